/*
 * Holds one DataItem behind the WPF IDataObject interface. Every SetData overload stores the data
 * cast to DataItem, which is null for any other object, together with a Type. Every GetData
 * overload returns that item whatever format is asked for. GetDataPresent compares the asked
 * format with the stored Type, resolving it with Type.GetType when it comes as a string, and
 * GetFormats lists nothing.
 */
using lanbenia.pnds.model.enums;
using System;
using System.Windows;
using DataItem = lanbenia.pnds.model.persistance.DataItem;

namespace lanbenia.pnds.service.project;

public class ClipboardDataObject : IDataObject
{
    DataItem _item;
    Type _type;
    public object GetData(string format) => _item;

    public object GetData(string format, bool autoConvert) => _item;

    public object GetData(Type format) => _item;

    public bool GetDataPresent(string format) => _type != null && Type.GetType(format) == _type;

    public bool GetDataPresent(string format, bool autoConvert) => _type != null && Type.GetType(format) == _type;

    public bool GetDataPresent(Type format) => _type != null && format == _type;

    public string[] GetFormats() => [];

    public string[] GetFormats(bool autoConvert) => [];

    public void SetData(object data)
    {
        _item = data as DataItem;
        _type = data.GetType();
    }

    public void SetData(string format, object data)
    {
        _item = data as DataItem;
        // Type.GetType returns null for a name it cannot resolve, and a null _type makes every
        // GetDataPresent call return false.
        _type = Type.GetType(format);
    }

    public void SetData(string format, object data, bool autoConvert)
    {
        _item = data as DataItem;
        _type = Type.GetType(format);
    }

    public void SetData(Type format, object data)
    {
        _item = data as DataItem;
        _type = format;
    }
}
