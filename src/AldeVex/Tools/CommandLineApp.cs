/*
 * Runs command-line tools chosen by name. Main loads an AppsFactory, creates the app named by the
 * first argument, gives it the console reader and writer, and runs it with the remaining
 * arguments. It prints usage and returns 1 when no app matches or Run throws. CommandLineAppBase
 * gives apps a name, a usage dictionary and replaceable reader and writer. Usage dictionaries keep
 * the general message under the empty-string key and one help line under every other key.
 */
using System;
using System.IO;
using System.Collections;

using AldeVex.Util;

namespace AldeVex.Tools {
  /// <summary>
  /// Thrown from an app's Run to make Main print the expected minimum argument count, followed by
  /// the app's usage.
  /// </summary>
  public class UsageException : Exception {
    public int ExpectedMinNumberOfParameters = 0;
    public UsageException(int expectedMinNumberOfParameters) {
      ExpectedMinNumberOfParameters = expectedMinNumberOfParameters;
    }
  }

  public class ScanOrderAttribute : Attribute {
    public int ScanOrder;
    public ScanOrderAttribute(int scanOrder) {
      ScanOrder = scanOrder;
    }
  }
  public class DefaultValueAttribute : Attribute {
    public string DefaultValue;
    public DefaultValueAttribute(string defaultValue) {
      DefaultValue = defaultValue;
    }
  }
  public class UsageAttribute : Attribute {
    public string Message;
    public UsageAttribute(string message) {
      Message = message;
    }
  }

  public class CommandLineAppBase : ICommandLineApp, IUsageProvider {
    protected string appName;
    protected IDictionary usage;

    private TextWriter textWriter = Console.Out;
    private TextReader textReader = Console.In;

    [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
    private static extern Int32 FreeConsole();

    /// <summary>
    /// Entries are added with Add, so a duplicate key, or an entry keyed by the empty string,
    /// throws ArgumentException.
    /// </summary>
    public static IDictionary SpecifyUsage(string defaultMessage,  params DictionaryEntry[] entries) {
      IDictionary dict = new Hashtable();
      dict[string.Empty] = defaultMessage;
      foreach (DictionaryEntry entry in entries)
        dict.Add(entry.Key, entry.Value);
      return dict;
    }

    public static IDictionary SpecifyUsage(string defaultMessage, Type typeToReflect, params DictionaryEntry[] notes) {
      // The default message overwrites any empty-string key that the reflected usage already
      // contains.
      IDictionary dict = PropertyStringReflector.Usage(typeToReflect, notes);
      dict[string.Empty] = defaultMessage;
      return dict;
    }
    /// <summary>
    /// Builds usage from settingsObjectType by reflection, with appName as the general message.
    /// </summary>
    protected CommandLineAppBase(string appName, Type settingsObjectType, params DictionaryEntry[] usageEntries)
      : this(appName, SpecifyUsage(appName, settingsObjectType, usageEntries)) {
    }
    protected CommandLineAppBase(string appName, params DictionaryEntry[] usageEntries)
      : this(appName, SpecifyUsage(appName, usageEntries)) {
    }
    protected CommandLineAppBase(string appName, IDictionary usage) {
      this.appName = appName;
      this.usage = usage;
    }

    public virtual TextWriter Writer {
      get { return textWriter; }
      set { textWriter = value; }
    }

    public virtual TextReader Reader {
      get { return textReader; }
      set { textReader = value; }
    }

    public virtual int Run(string[] args) {
      return 0;
    }

    public virtual string DisplayName {
      get { return appName; }
    }

    public virtual IDictionary Usage {
      get { return usage; }
    }

    /// <summary>
    /// Output moves to standard error before the console is released; the result is true when
    /// FreeConsole returns zero, which it does on failure.
    /// </summary>
    public bool CloseConsoleWindow() {
      Writer = Console.Error;
      return (FreeConsole() == 0);
    }
  }

  public class CommandLineApp {

    private static TextWriter writer = Console.Out;
    private static TextReader reader = Console.In;

    public static string[] RemoveFromFront(string[] args, int count) {
      // Clamped at zero, so removing more items than exist gives an empty array; for example,
      // three args with count 1 copy args[1] and args[2].
      int remaining = Math.Max(args.Length - count, 0);
      string[] newArray = new string[remaining];
      Array.Copy(args, args.Length - remaining, newArray, 0, remaining);
      return newArray;
    }

    public static void ShowUsage(IUsageProvider up) {
      writer.WriteLine("Usage:");
      writer.WriteLine("\t" + up.Usage[string.Empty] + "\n");

      // The widest key sets the column width; for example, keys "run" and "config" pad every name
      // to 6 characters before the four-space gap.
      int maxlen = 1;
      foreach (string key in up.Usage.Keys) {
        if (key.Length > maxlen)
          maxlen = key.Length;
      }

      foreach (object key in up.Usage.Keys) {
        // Skips the empty key, because it was already printed as the general message.
        if (key is string && !key.Equals(string.Empty))
          writer.WriteLine("{0,-" + maxlen + "}" + "    " + "{1}", key as string, up.Usage[key] as string);
      }
    }

    /// <summary>
    /// Main application entry point for command line applications.
    /// </summary>
    /// <param name="args">The command-line parameters.</param>
    /// <returns></returns>
    public static int Main(string[] args) {
      // the name of an object that implements "ICommandLineApp" gets passed to this method,
      // based on which, we create an instance of the app.
      AppsFactory appsFactory;

      appsFactory = new AppsFactory(true);

      ICommandLineApp app;
      // With no arguments Factory looks up a null name, which matches only an entry with a null
      // AppName; otherwise Main prints usage for all apps.
      if (args.Length == 0)
        app = appsFactory.Factory(null) as ICommandLineApp;
      else
        app = appsFactory.Factory(args[0]) as ICommandLineApp;

      // Also null when the created object does not implement ICommandLineApp.
      if (app == null) {
        ShowUsage(appsFactory);
        return 1;
      }

      // These static streams are the console streams captured when the class was initialized.
      app.Reader = reader;
      app.Writer = writer;

      try {
        // args[0] is the app name, so the app receives only its own arguments.
        return app.Run(RemoveFromFront(args, 1));
      } catch (UsageException ue) {
        writer.WriteLine("Expected at least {0} arguments.", ue.ExpectedMinNumberOfParameters);
        ShowUsage(app);
        return 1;
      } catch (Exception e) {
        // For any other exception, Main prints the app name and the full exception text, then the
        // usage.
        writer.WriteLine(app.DisplayName + ":\n" + e.ToString());
        ShowUsage(app);
        return 1;
      }
    }

  }
}
