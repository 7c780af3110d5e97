using System;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.tree.interfaces;

namespace lanbenia.pnds.service.tree.dataentries
{
    /// <summary>
    /// The COB-ID of a PDO (CANopen): bit 31 set marks the PDO not valid, bit 30 set marks RTR not
    /// allowed, bits 0 to 10 hold the CAN-ID. A fixed COB-ID is the default for its slot plus the
    /// node id of the nearest <see cref="ICanOpenNodeIdProvider"/> and follows that node id.
    /// </summary>
    [Serializable]
    public class PdoCobID : ItemViewModel, ICanOpenNodeIdChangeListiner
    {
        private const uint NotValidBit = 0x80000000;
        private const uint ReservedBit = 0x40000000;
        private const uint CanIdMask = 0x7FF;

        private uint _value = NotValidBit;
        private PdoFrame _frame;
        private ICanOpenNodeIdProvider _provider;
        private ushort _fixedBase;

        public PdoCobID()
        {
            CanOpenNodeIdChangeAction = UpdateFixedCanId;
        }

        public Action CanOpenNodeIdChangeAction { get; }

        public bool IsFixed { get; private set; }

        public uint Value
        {
            get => _value;
            set
            {
                if (_value == value)
                    return;
                _value = value;
                OnPropertyChanged(nameof(Value));
                OnPropertyChanged(nameof(CanID));
                OnPropertyChanged(nameof(CanIDAsString));
                OnPropertyChanged(nameof(IsValid));
                OnPropertyChanged(nameof(IsReserved));
                Validate();
            }
        }

        public uint CanID
        {
            get => _value & CanIdMask;
            set
            {
                if (IsFixed && value != CanID)
                    throw new InvalidOperationException(Properties.Resources.PdoCobID_CanID_Fixed_PDO_COB_ID_cannot_be_changed);
                Value = (_value & ~CanIdMask) | (value & CanIdMask);
            }
        }

        public string CanIDAsString
        {
            get => CanID.ToString("X3");
            set
            {
                if (IsFixed)
                    throw new InvalidOperationException(Properties.Resources.PdoCobID_CanIDAsString_Modification_is_not_allowed_on_fixed_COB_IDs);
                if (uint.TryParse(value, System.Globalization.NumberStyles.HexNumber, null, out var canId) && canId <= CanIdMask)
                {
                    ClearError(PnDErrorType.InputValueError);
                    CanID = canId;
                }
                else
                {
                    SetError(PnDErrorType.InputValueError);
                }
            }
        }

        public bool IsValid
        {
            get => (_value & NotValidBit) == 0;
            set => Value = value ? _value & ~NotValidBit : _value | NotValidBit;
        }

        public bool IsReserved
        {
            get => (_value & ReservedBit) != 0;
            set => Value = value ? _value | ReservedBit : _value & ~ReservedBit;
        }

        public PdoFrame Frame
        {
            get => _frame;
            set => SetProperty(ref _frame, value);
        }

        /// <summary>
        /// Makes this COB-ID the fixed default of its slot: the base plus the provider's node id,
        /// kept up to date when that node id changes.
        /// </summary>
        public void SetFixedPdoCobId(ICanOpenNodeIdProvider provider, ushort defaultCobId)
        {
            if (_provider != provider)
            {
                _provider?.Unsubscribe(this);
                provider?.Subscribe(this);
                _provider = provider;
            }
            _fixedBase = defaultCobId;
            IsFixed = false;
            UpdateFixedCanId();
        }

        private void UpdateFixedCanId()
        {
            IsFixed = false;
            CanID = (uint)(_fixedBase + (_provider?.CanOpenNodeId ?? 0));
            IsFixed = true;
        }

        /// <summary>
        /// A valid COB-ID needs a CAN-ID between 0x001 and 0x7FF.
        /// </summary>
        public bool Validate()
        {
            if (IsValid && CanID == 0)
            {
                SetError(PnDErrorType.PdoInvalidCobId);
                return false;
            }
            ClearError(PnDErrorType.PdoInvalidCobId);
            return true;
        }
    }
}
