/*
 * Checks that ReadDataItem keeps a loaded DataItem's key-value properties on the structure, in the
 * order they were saved. The nested Structure overrides every abstract member with an empty list,
 * a no-op or false, so the test exercises only the base class's reading of properties.
 */
using System.Collections.ObjectModel;
using lanbenia.pnds.model.persistance;
using lanbenia.pnds.model.persistance.shared;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.interfaces;

namespace lanbenia.pnds.tests.tree;

/// <summary>
/// A structure's properties as a saved project holds them. The tree's structures keep WPF statics,
/// so a bare structure stands in for them.
/// </summary>
public class DataStructureTests
{
    private sealed class Structure : DataStructure
    {
        public override void AddNode(INode<ItemViewModel> node) { }
        public override void AddNode(INode<ItemViewModel> parent, INode<ItemViewModel> node) { }
        public override void RemoveNode(INode<ItemViewModel> node) { }
        public override ObservableCollection<ItemViewModel> GetAllItems() => [];
        public override List<ParentChildRelationshipEntity> GetRelationships() => [];
        public override ObservableCollection<INode<ItemViewModel>> GetAllNodes() => [];
        public override void BuildStructure(List<INode<ItemViewModel>> items, List<ParentChildRelationshipEntity> relations) { }
        public override bool SaveToFile(string fileName) => false;
    }

    [Fact]
    public void PropertiesWithTheApplicationsKeysAreKeptOnLoad()
    {
        var structure = new Structure();
        structure.ReadDataItem(new DataItem
        {
            Properties = [new KeyValuePairDataItem { Key = "Name", Value = "Axis 1" }, new KeyValuePairDataItem { Key = "AutoRefresh", Value = "True" }]
        });

        // The keys come back in saved order, Name before AutoRefresh; only the keys are compared,
        // not the values.
        Assert.Equal(["Name", "AutoRefresh"], structure.Properties.Select(p => p.Key));
    }
}
