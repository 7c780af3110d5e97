/*
 * Converts tree view models to and from XML with XmlSerializer and resolves a type from a
 * type-name string for deserialization. The constructor records the full names of all types in the
 * assemblies loaded at that moment. Deserialize(objectType, data) matches the last segment of the
 * given name against that list and builds a name that Type.GetType can load. It caches the result
 * for each objectType string. StructureVersion and SerializationType are plain stored settings
 * with no logic here.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.tree;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace lanbenia.pnds.service.project;

public class DataStructureManager
{
    private static DataStructureManager? _instance;

    /// <summary>
    /// Created on first access. The constructor is public too, so an instance built separately
    /// keeps its own type list and cache.
    /// </summary>
    public static DataStructureManager Instance => _instance ??= new DataStructureManager();

    private readonly Dictionary<string, string> _typeMapping = [];
    private readonly List<string> _typeList;

    public DataStructureManager()
    {
        Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

        _typeList = [];

        foreach (Assembly assembly in assemblies)
        {
            Type[] tmpTypes = [];
            try
            {
                // GetTypes throws for an assembly whose types cannot all be loaded, and such an
                // assembly then adds no names.
                tmpTypes = assembly.GetTypes();
            }
            catch (Exception)
            {
            }
            foreach (Type type in tmpTypes)
            {
                _typeList.Add(type.FullName!);
            }
        }
    }

    public int StructureVersion { get; set; }
    public SerializationTypes SerializationType { get; set; }

    public string Serialize(ItemViewModel entity)
    {
        var serializer = new XmlSerializer(entity.GetType());

        string xml = string.Empty;

        var ns = new XmlSerializerNamespaces();
        // Mapping the empty prefix to the empty namespace keeps the default xsi and xsd
        // declarations off the root element.
        ns.Add(string.Empty, string.Empty);
        using (var sw = new StringWriter())
        using (var writer = XmlWriter.Create(sw, new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true }))
        {
            serializer.Serialize(writer, entity, ns);
            xml = sw.ToString();
        }
        return xml;
    }

    public T? Deserialize<T>(string data) where T : ItemViewModel
    {
        var serializer = new XmlSerializer(typeof(T));
        return (T?)serializer.Deserialize(new StringReader(data));
    }

    public T? Deserialize<T>(string objectType, string data) where T : ItemViewModel => (T?)Deserialize(objectType, data);

    public ItemViewModel? Deserialize(string objectType, string data)
    {
        Type? type = null;

        if (_typeMapping.ContainsKey(objectType))
        {
            type = Type.GetType(_typeMapping[objectType]);
        }
        else
        {
            string className = "";
            string fullName = "";
            if (objectType.Contains('`'))
            {
                var index = objectType.LastIndexOf('`');
                var dotIndex = objectType[..index].LastIndexOf('.');

                // For "Ns.Foo`1[Ns.Bar]", index is 6 and dotIndex is 2, so className is ".Foo`1":
                // the dot, the name, the backtick and one arity character. The bracket part
                // "[Ns.Bar]" is then appended to the matched full name. Single throws when no
                // known type, or more than one, ends with className.
                className = objectType.Substring(dotIndex, index - dotIndex + 2);
                // get full name
                fullName = _typeList.Single(t => t.EndsWith(className));

                var bracket = objectType.Substring(objectType.LastIndexOf('['), objectType.LastIndexOf("]") - objectType.LastIndexOf('[') + 1);

                fullName += bracket;
            }
            else
            {
                // className keeps its leading dot, so ".Foo" matches Ns.Foo but not Ns.BarFoo. No
                // match, or several matches, leave fullName empty.
                className = objectType.Substring(objectType.LastIndexOf('.'));

                int count = _typeList.Count(t => t.EndsWith(className));

                // get full name
                fullName = count == 1 ? _typeList.Single(t => t.EndsWith(className)) : "";
            }

            type = Type.GetType(fullName);

            // The name is cached even when no type was found, so later calls with the same
            // objectType skip the search and reuse that name.
            if (!_typeMapping.ContainsKey(objectType))
                _typeMapping.Add(objectType, fullName);
        }

        if (type == null)
            return null;

        var serializer = new XmlSerializer(type);

        return (ItemViewModel?)serializer.Deserialize(new StringReader(data));
    }
}
