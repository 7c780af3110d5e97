using LanbeniaPnDsValidations.Enums;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace BellaDex.Models
{
    public class ScriptMessage : MessageBase
    {
        private string testStep;

        public string TestStep
        {
            get => testStep;
            // Stores the value as given, so setting "Init" reads back as "Init".
            set => testStep = value;
        }

        public override string ToString()
        {
            return "TestStep - " + TestStep + ", Description - " + Description;
        }
    }
}
