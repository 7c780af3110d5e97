/*
 * Presents a 16-bit hex variable as eight three-state buttons, one per bit of the low byte, with
 * bit i+8 of the high byte acting as the flag that bit i is in use. The constructor parses the hex
 * text into the value field and decodes each bit pair into state 0, 1 or 2, where 2 means the flag
 * bit is clear. It copies these states into the string Button properties the view binds to. Each
 * click moves its button to the next state, edits the matching bit pair in the value field, and
 * writes the result back as four hex digits through the base class's Value property, which updates
 * the underlying variable. Clicks edit the value field in place and never re-read the variable, so
 * the field and the buttonValue fields must stay in step.
 */
using CommunityToolkit.Mvvm.Input;

namespace lanbenia.pnds.viewmodel.parameters.complex.nanoj;

public class UCNanoJ8BitViewModel : UCNanoJBaseViewModel
{
    /// <summary>
    /// Composite format that puts 0x in front of the zero-padded hex digits.
    /// </summary>
    private const string PrepaddedHexString = "0x{0}";
    /// <summary>
    /// Working copy of the variable's 16 bits; only the constructor and the click handlers change
    /// it.
    /// </summary>
    private ushort value;

    /// <summary>
    /// Text shown on each button, always "0", "1" or "2", mirroring the matching buttonValue field.
    /// </summary>
    private string button0;
    private string button1;
    private string button2;
    private string button3;
    private string button4;
    private string button5;
    private string button6;
    private string button7;

    /// <summary>
    /// Numeric state per button: 0 means bit i is clear, 1 means bit i is set, 2 means flag bit i+8
    /// is clear.
    /// </summary>
    private int buttonValue0;
    private int buttonValue1;
    private int buttonValue2;
    private int buttonValue3;
    private int buttonValue4;
    private int buttonValue5;
    private int buttonValue6;
    private int buttonValue7;

    private readonly lanbenia.pnds.service.modules.nanoj.objects.NanoJVariable variable;

    public UCNanoJ8BitViewModel(lanbenia.pnds.service.modules.nanoj.objects.NanoJVariable variableItem) : base(variableItem)
    {
        variable = variableItem;
        // Base 16 parsing accepts an optional 0x prefix; text that is not valid hex, or that
        // exceeds 0xFFFF, throws here.
        value = System.Convert.ToUInt16(variable.Value, 16);
        // Each line tests flag bit i+8, and the shifted result is nonzero exactly when that bit is
        // set; the state is then bit i (0 or 1), otherwise 2. Example: for "0x0103", bit 8 is set,
        // so Button0 = 1; bit 9 is clear, so Button1 = 2 even though bit 1 is set.
        buttonValue0 = (value & 0x100) >> 7 > 0 ? value & 1 : 2;
        buttonValue1 = (value & 0x200) >> 8 > 0 ? (value & 2) >> 1 : 2;
        buttonValue2 = (value & 0x400) >> 9 > 0 ? (value & 4) >> 2 : 2;
        buttonValue3 = (value & 0x800) >> 10 > 0 ? (value & 8) >> 3 : 2;
        buttonValue4 = (value & 0x1000) >> 11 > 0 ? (value & 16) >> 4 : 2;
        buttonValue5 = (value & 0x2000) >> 12 > 0 ? (value & 32) >> 5 : 2;
        buttonValue6 = (value & 0x4000) >> 13 > 0 ? (value & 64) >> 6 : 2;
        buttonValue7 = (value & 0x8000) >> 14 > 0 ? (value & 128) >> 7 : 2;

        // Assigning through the properties raises change notifications for the view.
        Button0 = buttonValue0.ToString();
        Button1 = buttonValue1.ToString();
        Button2 = buttonValue2.ToString();
        Button3 = buttonValue3.ToString();
        Button4 = buttonValue4.ToString();
        Button5 = buttonValue5.ToString();
        Button6 = buttonValue6.ToString();
        Button7 = buttonValue7.ToString();
    }

    /// <summary>
    /// Expression-bodied, so every read creates a new command instance wired to the matching
    /// handler.
    /// </summary>
    public RelayCommand Button0Click => new RelayCommand(OnButton0Click);
    public RelayCommand Button1Click => new RelayCommand(OnButton1Click);
    public RelayCommand Button2Click => new RelayCommand(OnButton2Click);
    public RelayCommand Button3Click => new RelayCommand(OnButton3Click);
    public RelayCommand Button4Click => new RelayCommand(OnButton4Click);
    public RelayCommand Button5Click => new RelayCommand(OnButton5Click);
    public RelayCommand Button6Click => new RelayCommand(OnButton6Click);
    public RelayCommand Button7Click => new RelayCommand(OnButton7Click);

    /// <summary>
    /// Each ButtonN setter raises PropertyChanged on every assignment, with no check for unchanged
    /// text.
    /// </summary>
    public string Button0
    {
        get => button0;
        set
        {
            button0 = value;
            OnPropertyChanged("Button0");
        }
    }

    public string Button1
    {
        get => button1;
        set
        {
            button1 = value;
            OnPropertyChanged("Button1");
        }
    }

    public string Button2
    {
        get => button2;
        set
        {
            button2 = value;
            OnPropertyChanged("Button2");
        }
    }

    public string Button3
    {
        get => button3;
        set
        {
            button3 = value;
            OnPropertyChanged("Button3");
        }
    }

    public string Button4
    {
        get => button4;
        set
        {
            button4 = value;
            OnPropertyChanged("Button4");
        }
    }

    public string Button5
    {
        get => button5;
        set
        {
            button5 = value;
            OnPropertyChanged("Button5");
        }
    }

    public string Button6
    {
        get => button6;
        set
        {
            button6 = value;
            OnPropertyChanged("Button6");
        }
    }

    public string Button7
    {
        get => button7;
        set
        {
            button7 = value;
            OnPropertyChanged("Button7");
        }
    }

    /// <summary>
    /// Cycles button 0 and rewrites bit 0 together with its flag bit 8. The other seven handlers
    /// repeat this for bit i and bit i+8.
    /// </summary>
    private void OnButton0Click()
    {
        buttonValue0 = IncrementCounter(buttonValue0);
        Button0 = buttonValue0.ToString();

        // State 2 clears both bits, so the pair then decodes as unused.
        if (Button0 == "2")
        {
            value = lanbenia.techbase.numeric.BinaryConvertor.ClearBit(value, 0);
            value = lanbenia.techbase.numeric.BinaryConvertor.ClearBit(value, 8);
        }
        else
        {
            // States 0 and 1 write bit 0 and always set flag bit 8, so the pair decodes back to
            // the same state.
            value = Button0 == "0"
                ? lanbenia.techbase.numeric.BinaryConvertor.ClearBit(value, 0)
                : lanbenia.techbase.numeric.BinaryConvertor.SetBit(value, 0);

            value = lanbenia.techbase.numeric.BinaryConvertor.SetBit(value, 8);
        }

        // Example: starting from "0x0103", a click moves state 1 to 2, clears bits 0 and 8, and
        // leaves 0x0002, which is padded to "0002" and becomes "0x0002". The base setter skips the
        // write when the text is unchanged.
        Value = string.Format(PrepaddedHexString, value.ToString(techbase.utils.StringFormat.String_Format_X).PadLeft(4, '0'));
    }

    private void OnButton1Click()
    {
        buttonValue1 = IncrementCounter(buttonValue1);
        Button1 = buttonValue1.ToString();

        if (Button1 == "2")
        {
            value = lanbenia.techbase.numeric.BinaryConvertor.ClearBit(value, 1);
            value = lanbenia.techbase.numeric.BinaryConvertor.ClearBit(value, 9);
        }
        else
        {
            value = Button1 == "0"
                ? lanbenia.techbase.numeric.BinaryConvertor.ClearBit(value, 1)
                : lanbenia.techbase.numeric.BinaryConvertor.SetBit(value, 1);

            value = lanbenia.techbase.numeric.BinaryConvertor.SetBit(value, 9);
        }

        Value = string.Format(PrepaddedHexString, value.ToString(techbase.utils.StringFormat.String_Format_X).PadLeft(4, '0'));
    }

    private void OnButton2Click()
    {
        buttonValue2 = IncrementCounter(buttonValue2);
        Button2 = buttonValue2.ToString();

        if (Button2 == "2")
        {
            value = lanbenia.techbase.numeric.BinaryConvertor.ClearBit(value, 2);
            value = lanbenia.techbase.numeric.BinaryConvertor.ClearBit(value, 10);
        }
        else
        {
            value = Button2 == "0"
                ? lanbenia.techbase.numeric.BinaryConvertor.ClearBit(value, 2)
                : lanbenia.techbase.numeric.BinaryConvertor.SetBit(value, 2);

            value = lanbenia.techbase.numeric.BinaryConvertor.SetBit(value, 10);
        }

        Value = string.Format(PrepaddedHexString, value.ToString(techbase.utils.StringFormat.String_Format_X).PadLeft(4, '0'));
    }

    private void OnButton3Click()
    {
        buttonValue3 = IncrementCounter(buttonValue3);
        Button3 = buttonValue3.ToString();

        if (Button3 == "2")
        {
            value = lanbenia.techbase.numeric.BinaryConvertor.ClearBit(value, 3);
            value = lanbenia.techbase.numeric.BinaryConvertor.ClearBit(value, 11);
        }
        else
        {
            value = Button3 == "0"
                ? lanbenia.techbase.numeric.BinaryConvertor.ClearBit(value, 3)
                : lanbenia.techbase.numeric.BinaryConvertor.SetBit(value, 3);

            value = lanbenia.techbase.numeric.BinaryConvertor.SetBit(value, 11);
        }

        Value = string.Format(PrepaddedHexString, value.ToString(techbase.utils.StringFormat.String_Format_X).PadLeft(4, '0'));
    }

    private void OnButton4Click()
    {
        buttonValue4 = IncrementCounter(buttonValue4);
        Button4 = buttonValue4.ToString();

        if (Button4 == "2")
        {
            value = lanbenia.techbase.numeric.BinaryConvertor.ClearBit(value, 4);
            value = lanbenia.techbase.numeric.BinaryConvertor.ClearBit(value, 12);
        }
        else
        {
            value = Button4 == "0"
                ? lanbenia.techbase.numeric.BinaryConvertor.ClearBit(value, 4)
                : lanbenia.techbase.numeric.BinaryConvertor.SetBit(value, 4);

            value = lanbenia.techbase.numeric.BinaryConvertor.SetBit(value, 12);
        }

        Value = string.Format(PrepaddedHexString, value.ToString(techbase.utils.StringFormat.String_Format_X).PadLeft(4, '0'));
    }

    private void OnButton5Click()
    {
        buttonValue5 = IncrementCounter(buttonValue5);
        Button5 = buttonValue5.ToString();

        if (Button5 == "2")
        {
            value = lanbenia.techbase.numeric.BinaryConvertor.ClearBit(value, 5);
            value = lanbenia.techbase.numeric.BinaryConvertor.ClearBit(value, 13);
        }
        else
        {
            value = Button5 == "0"
                ? lanbenia.techbase.numeric.BinaryConvertor.ClearBit(value, 5)
                : lanbenia.techbase.numeric.BinaryConvertor.SetBit(value, 5);

            value = lanbenia.techbase.numeric.BinaryConvertor.SetBit(value, 13);
        }

        Value = string.Format(PrepaddedHexString, value.ToString(techbase.utils.StringFormat.String_Format_X).PadLeft(4, '0'));
    }

    private void OnButton6Click()
    {
        buttonValue6 = IncrementCounter(buttonValue6);
        Button6 = buttonValue6.ToString();

        if (Button6 == "2")
        {
            value = lanbenia.techbase.numeric.BinaryConvertor.ClearBit(value, 6);
            value = lanbenia.techbase.numeric.BinaryConvertor.ClearBit(value, 14);
        }
        else
        {
            value = Button6 == "0"
                ? lanbenia.techbase.numeric.BinaryConvertor.ClearBit(value, 6)
                : lanbenia.techbase.numeric.BinaryConvertor.SetBit(value, 6);

            value = lanbenia.techbase.numeric.BinaryConvertor.SetBit(value, 14);
        }

        Value = string.Format(PrepaddedHexString, value.ToString(techbase.utils.StringFormat.String_Format_X).PadLeft(4, '0'));
    }

    /// <summary>
    /// Last handler: bit 7 with flag bit 15, the top bit of the ushort.
    /// </summary>
    private void OnButton7Click()
    {
        buttonValue7 = IncrementCounter(buttonValue7);
        Button7 = buttonValue7.ToString();

        if (Button7 == "2")
        {
            value = lanbenia.techbase.numeric.BinaryConvertor.ClearBit(value, 7);
            value = lanbenia.techbase.numeric.BinaryConvertor.ClearBit(value, 15);
        }
        else
        {
            value = Button7 == "0"
                ? lanbenia.techbase.numeric.BinaryConvertor.ClearBit(value, 7)
                : lanbenia.techbase.numeric.BinaryConvertor.SetBit(value, 7);

            value = lanbenia.techbase.numeric.BinaryConvertor.SetBit(value, 15);
        }

        Value = string.Format(PrepaddedHexString, value.ToString(techbase.utils.StringFormat.String_Format_X).PadLeft(4, '0'));
    }

    /// <summary>
    /// Steps 0 to 1 to 2, then back to 0; any input of 2 or more wraps to 0 after the increment.
    /// </summary>
    private int IncrementCounter(int counter)
    {
        counter += 1;
        if (counter > 2)
        {
            counter = 0;
        }

        return counter;
    }
}
