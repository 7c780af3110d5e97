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
            // Appends a space, so setting "Init" reads back as "Init ", and null reads back as "
            // ".
            set => testStep = value + " ";
        }

        public override string ToString()
        {
            return "TestStep - " + TestStep + ", Description - " + Description;
        }
    }
}
