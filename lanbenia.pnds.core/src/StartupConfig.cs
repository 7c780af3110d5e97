 namespace lanbenia.pnds.core;
 
 
 /// <summary>
 /// Represents configuration parameters that can be passed at application startup.
 /// </summary>
 public class StartupConfig
 {
     /// <summary>
     /// Gets or sets the startup project identifier.
     /// The value is empty by default,
     /// meaning no specific project is opened unless a valid identifier is provided.
     /// </summary>
     public string StartupProject { get; set; } = string.Empty;
 
     /// <summary>
     /// Leaves StartupProject as an empty string, so a config built without arguments opens no
     /// project.
     /// </summary>
     public StartupConfig()
     {
         
     }
 }
