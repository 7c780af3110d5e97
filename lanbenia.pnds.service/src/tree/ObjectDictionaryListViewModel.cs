/*
 * Nests, inside an otherwise empty ObjectDictionaryListViewModel, a generic object dictionary
 * entry that also carries a group (name, index and expanded state), plus a small observable class
 * that holds that group. GroupedODCollection<T> persists through GroupedODCollectionDataItem<T>.
 * Reading DataObject writes the entry's fields and group into the held data item, and assigning it
 * reads them back. ToDataItem builds a fresh data item from the base conversion plus the group
 * fields, and ToObjectDictionaryDataEntry clones the entry into a new plain
 * ObjectDictionaryDataEntry<T>.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using lanbenia.pnds.model.persistance;
using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using System.Xml.Serialization;

namespace lanbenia.pnds.service.tree;

public class ObjectDictionaryListViewModel
{
    public ObjectDictionaryListViewModel()
    {

    }

    public class GroupedODCollection<T> : ObjectDictionaryDataEntry<T>, interfaces.ObjectDictionaryListViewModel.IGroupedODCollection where T : struct
    {
        private GroupedODCollectionDataItem<T> _dataObject = new();
        /// <summary>
        /// These display strings are always empty and are excluded from XML serialization.
        /// </summary>
        [XmlIgnore] public string BitIndex { get; } = "";
        [XmlIgnore] public string BitDescription { get; } = "";
        [XmlIgnore] public string LastReadBitValue { get; } = "";
        [XmlIgnore] public string ListItems { get; } = "";

        /// <summary>
        /// Settable UI state, also kept out of XML serialization.
        /// </summary>
        [XmlIgnore] public string SelectedValueItem { get; set; } = "";
        [XmlIgnore] public string ValueToSet { get; set; } = "";

        public MyCustomGroupName MyCustomGroupName { get; set; }

        public GroupedODCollection()
        {
            // Value and LastReadValue start at default(T), for example 0 for numeric T. Each entry
            // gets its own group object.
            Value = default(T);
            LastReadValue = default(T);
            MyCustomGroupName = new();
        }

        [XmlIgnore]
        public override DataItem DataObject
        {
            get
            {
                WriteDataItem(_dataObject);
                return _dataObject;
            }
            set
            {
                // The as cast turns a DataItem of another type into null, and the read that
                // follows then fails on its first field access.
                _dataObject = value as GroupedODCollectionDataItem<T>;
                ReadDataItem(_dataObject);
            }
        }

        /// <summary>
        /// Because this is declared with new, it hides the base method, and only calls made through
        /// a GroupedODCollection reference reach it. The DataObject accessors here are such calls.
        /// The group is flattened into GroupName, GroupIndex and Expanded before the base write
        /// runs.
        /// </summary>
        public new void WriteDataItem(DataItem item)
        {
            (item as GroupedODCollectionDataItem<T>).Unit = Unit;
            (item as GroupedODCollectionDataItem<T>).Access = Access;
            (item as GroupedODCollectionDataItem<T>).ValueType = ValueType;
            (item as GroupedODCollectionDataItem<T>).DataEntryType = DataEntryType;
            (item as GroupedODCollectionDataItem<T>).Value = Value;
            (item as GroupedODCollectionDataItem<T>).TemplateValue = TemplateValue;
            (item as GroupedODCollectionDataItem<T>).IsSafeValue = IsSafeValue;

            (item as GroupedODCollectionDataItem<T>).Expanded = MyCustomGroupName.Expanded;
            (item as GroupedODCollectionDataItem<T>).GroupName = MyCustomGroupName.Name;
            (item as GroupedODCollectionDataItem<T>).GroupIndex = MyCustomGroupName.Index;

            base.WriteDataItem(item);

        }

        public new void ReadDataItem(DataItem item)
        {
            Unit = (item as GroupedODCollectionDataItem<T>).Unit;
            Access = (item as GroupedODCollectionDataItem<T>).Access;
            ValueType = (item as GroupedODCollectionDataItem<T>).ValueType;
            DataEntryType = (item as GroupedODCollectionDataItem<T>).DataEntryType;
            Value = (item as GroupedODCollectionDataItem<T>).Value;
            TemplateValue = (item as GroupedODCollectionDataItem<T>).TemplateValue;
            IsSafeValue = (item as GroupedODCollectionDataItem<T>).IsSafeValue;

            // Each read replaces the group object with a new one, so any holder of the previous
            // MyCustomGroupName stops seeing changes.
            MyCustomGroupName = new()
            {
                Expanded = (item as GroupedODCollectionDataItem<T>).Expanded,
                Name = (item as GroupedODCollectionDataItem<T>).GroupName,
                Index = (item as GroupedODCollectionDataItem<T>).GroupIndex
            };

            base.ReadDataItem(item);

        }

        public override IObjectDictionaryElement ToObjectDictionaryDataEntry()
        {
            return Clone(new ObjectDictionaryDataEntry<T>(), false) as ObjectDictionaryDataEntry<T>;
        }

        public override DataEntryBaseItem ToDataItem()
        {
            // Starts from the base conversion wrapped in the grouped data item, then sets the
            // value, index and group fields explicitly.
            var entry = new GroupedODCollectionDataItem<T>(base.ToDataItem() as ObjectDictionaryDataItem<T>);
            entry.Value = Value;
            entry.TemplateValue = TemplateValue;
            entry.Index = Index;
            entry.SubIndex = SubIndex;
            entry.IsSafeValue = IsSafeValue;

            entry.GroupName = MyCustomGroupName.Name;
            entry.GroupIndex = MyCustomGroupName.Index;
            entry.Expanded = MyCustomGroupName.Expanded;

            return entry;
        }
    }


    public class MyCustomGroupName : ObservableRecipient
    {
        private bool expanded;

        public MyCustomGroupName() : base() { IsActive = true; }
        public string Name { get; set; }
        public string Index { get; set; }
        public bool Expanded
        {
            get => expanded;
            set
            {
                // Raises PropertyChanged on every assignment, even when the value is unchanged.
                expanded = value;
                OnPropertyChanged(nameof(Expanded));
            }
        }

        public override bool Equals(object obj)
        {
            var objCustomGroupName = obj as MyCustomGroupName;
            // Equality depends on Name and Index only and ignores Expanded. This instance's Name
            // and Index must be non-null for the comparison to run.
            return objCustomGroupName != null
                && Name.Equals(objCustomGroupName.Name)
                && Index.Equals(objCustomGroupName.Index);
        }

        public override int GetHashCode()
        {
            // The hash is consistent with Equals because it uses the same two fields. Different
            // pairs such as ("ab","c") and ("a","bc") share a hash, which is allowed because
            // Equals still tells them apart.
            return (Name + Index).GetHashCode();
        }
    }

}
