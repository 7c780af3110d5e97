/*
 * Defines a fixed set of data types and direction kinds as static instances behind private
 * constructors, so new ones come only from these statics and can be compared by reference. Each
 * instance carries the names used in generated output. Each class also parses text into one of its
 * instances, or throws ArgumentException.
 */
namespace lanbenia.services.nanoj.model {
    public sealed class InOutDataType {
        /// <summary>
        /// Offset holds the width in bits (64, 32, 16 or 8), which Mapping.GetMemoryAddress puts in
        /// the lowest byte of the address.
        /// </summary>
        public static InOutDataType U64 = new InOutDataType(64, "U64", "UNSIGNED64");
        public static InOutDataType S64 = new InOutDataType(64, "S64", "SIGNED64");
        public static InOutDataType U32 = new InOutDataType(32, "U32", "UNSIGNED32");
        public static InOutDataType S32 = new InOutDataType(32, "S32", "SIGNED32");
        public static InOutDataType U16 = new InOutDataType(16, "U16", "UNSIGNED16");
        public static InOutDataType S16 = new InOutDataType(16, "S16", "SIGNED16");
        public static InOutDataType U08 = new InOutDataType(8, "U08", "UNSIGNED8");
        public static InOutDataType S08 = new InOutDataType(8, "S08", "SIGNED8");

        public int Offset { get; }
    
        public string ShortName { get; }
    
        public string LongName { get; }

        private InOutDataType(int offset, string shortName, string longName) {
            Offset = offset;
            ShortName = shortName;
            LongName = longName;
        }

        /// <summary>
        /// Matching is exact and case-sensitive: "U32" and the alias "UINT" both give U32 and "INT"
        /// gives S32, while "u32" throws.
        /// </summary>
        public static InOutDataType ParseFromString(string input) {
            return input switch {
                "U64" => U64,
                "S64" => S64,
                "U32" or "UINT" => U32,
                "S32" or "INT" => S32,
                "U16" => U16,
                "S16" => S16,
                "U08" => U08,
                "S08" => S08,
                _ => throw new ArgumentException(input + " is not a supported mapping data type")
            };
        }
    }

    public sealed class InOutType {
        /// <summary>
        /// Each instance bundles its linker section name with its mapping.txt token, and that token
        /// includes the trailing semicolon.
        /// </summary>
        public static InOutType In { get; set; } = new(shortName: "in", name: "input",
            sectionName: ".inputs", type: model.enums.InOutTypeEnum.In, upperShortName: "In", mappingTxtName: "in;");

        public static InOutType Out { get; set; } = new(shortName: "out", name: "output",
            sectionName: ".outputs", type: model.enums.InOutTypeEnum.Out, upperShortName: "Out", mappingTxtName: "out;");

        public static InOutType Inout { get; set; } = new(shortName: "inout", name: "inout",
            sectionName: ".inoutputs", type: model.enums.InOutTypeEnum.Inout, upperShortName: "InOut", mappingTxtName: "inout;");

        public string ShortName { get; }

        public string UpperShortName { get; }

        public string Name { get; }

        public string SectionName { get; }

        public string MappingTxtName { get; }

        public model.enums.InOutTypeEnum Type { get; }

        private InOutType(string shortName, string upperShortName, string name, string sectionName, string mappingTxtName, model.enums.InOutTypeEnum type) {
            ShortName = shortName;
            UpperShortName = upperShortName;
            Name = name;
            SectionName = sectionName;
            MappingTxtName = mappingTxtName;
            Type = type;
        }

        /// <summary>
        /// Compares against Name ignoring case, not against ShortName, so "Input" or "OUTPUT" match
        /// while "in" and "out" throw. It reads the current static instances, so replacing In also
        /// changes what is returned.
        /// </summary>
        public static InOutType ParseFromString(string input) {
            if (input.ToLower() == In.Name.ToLower()) {
                return In;
            }
            if (input.ToLower() == Out.Name.ToLower()) {
                return Out;
            }
            if (input.ToLower() == Inout.Name.ToLower()) {
                return Inout;
            }
            throw new ArgumentException(input + " is not a valid mapping type");
        }
    }
}
