// Stand-in for Windows PowerShell's hosting classes (System.Management.Automation: PowerShell,
// PSObject, Language.CodeGeneration), which only Windows has. It runs the one-line scripts that
// PowerShellTool builds: the Storage (Mount-DiskImage, Dismount-DiskImage, Get-Volume), SmbShare
// (New-SmbShare, Remove-SmbShare), LocalAccounts (Get-LocalUser, New-LocalUser, Remove-LocalUser)
// cmdlets, with ConvertTo-SecureString and Select-Object -ExpandProperty. Mounted images, their
// volumes, shares and local users are kept in memory for the life of the process. A failing cmdlet
// writes nothing to the output, as a non-terminating error does; so do the DISM cmdlets
// (Enable/Disable-WindowsOptionalFeature), as there is no SMB feature to switch here.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;

namespace System.Management.Automation
{
    public class PSPropertyInfo
    {
        public string Name { get; }
        public object Value { get; }

        public PSPropertyInfo(string name, object value)
        {
            Name = name;
            Value = value;
        }
    }

    public class PSObject
    {
        private readonly object baseObject;

        public List<PSPropertyInfo> Properties { get; } = new List<PSPropertyInfo>();

        public PSObject(object baseObject, params object[] nameValuePairs)
        {
            this.baseObject = baseObject;
            for (int i = 0; i + 1 < nameValuePairs.Length; i += 2)
                Properties.Add(new PSPropertyInfo((string)nameValuePairs[i], nameValuePairs[i + 1]));
        }

        internal object this[string name] => Properties.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))?.Value;

        public override string ToString() => baseObject?.ToString() ?? "";
    }

    public class PowerShell
    {
        private static readonly object sync = new object();
        private static readonly Dictionary<string, char> images = new Dictionary<string, char>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, string> shares = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, string> users = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private readonly StringBuilder script = new StringBuilder();

        public static PowerShell Create() => new PowerShell();

        public PowerShell AddScript(string script)
        {
            this.script.AppendLine(script);
            return this;
        }

        /// <summary>
        /// Each script line runs as one pipeline; an unknown cmdlet yields nothing here, whereas
        /// PowerShell reports it as not found.
        /// </summary>
        public Collection<PSObject> Invoke()
        {
            var output = new Collection<PSObject>();
            lock (sync)
                foreach (string line in script.ToString().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    foreach (PSObject item in RunPipeline(line))
                        output.Add(item);
            return output;
        }

        private static List<PSObject> RunPipeline(string line)
        {
            List<PSObject> input = null;
            foreach (string command in Split(line, '|'))
            {
                List<string> words = Split(command, ' ');
                input = Run(words[0], Parameters(words.Skip(1).ToList()), input);
            }
            return input;
        }

        /// <summary>Splits on the separator outside quotes and parentheses; single-quoted text keeps its quotes.</summary>
        private static List<string> Split(string text, char separator)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            int depth = 0;
            bool quoted = false;
            foreach (char c in text)
            {
                // Only single quotes group text here; PowerShell's double quotes and backtick
                // escapes count as plain characters.
                if (c == '\'') quoted = !quoted;
                else if (!quoted && c == '(') depth++;
                else if (!quoted && c == ')') depth--;
                if (c == separator && !quoted && depth == 0)
                {
                    if (current.ToString().Trim() != "") parts.Add(current.ToString().Trim());
                    current.Clear();
                }
                else current.Append(c);
            }
            if (current.ToString().Trim() != "") parts.Add(current.ToString().Trim());
            return parts;
        }

        /// <summary>Named values under "-Name", switches as "true", positional values under "".</summary>
        private static Dictionary<string, string> Parameters(List<string> words)
        {
            var parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < words.Count; i++)
            {
                if (words[i].StartsWith("-"))
                {
                    bool hasValue = i + 1 < words.Count && !words[i + 1].StartsWith("-");
                    parameters[words[i].Substring(1)] = hasValue ? Value(words[++i]) : "true";
                }
                else parameters[""] = Value(words[i]);
            }
            return parameters;
        }

        private static string Value(string word)
        {
            if (word.StartsWith("(") && word.EndsWith(")"))
                return RunPipeline(word.Substring(1, word.Length - 2)).FirstOrDefault()?.ToString();
            if (word.StartsWith("'") && word.EndsWith("'") && word.Length > 1)
                return word.Substring(1, word.Length - 2).Replace("''", "'");
            return word;
        }

        private static string Get(Dictionary<string, string> parameters, string name)
        {
            string value;
            return parameters.TryGetValue(name, out value) ? value : null;
        }

        private static PSObject Volume(KeyValuePair<string, char> image) =>
            new PSObject(image.Value, "DriveLetter", image.Value);

        private static PSObject User(KeyValuePair<string, string> user) =>
            new PSObject(user.Key, "Name", user.Key, "Description", user.Value);

        /// <summary>Runs one cmdlet; input is null for the first cmdlet of a pipeline.</summary>
        private static List<PSObject> Run(string cmdlet, Dictionary<string, string> p, List<PSObject> input)
        {
            var output = new List<PSObject>();
            string name = Get(p, "Name");
            switch (cmdlet.ToLowerInvariant())
            {
                case "mount-diskimage":
                    string imagePath = Get(p, "ImagePath") ?? Get(p, "");
                    if (imagePath == null || !File.Exists(imagePath) || images.ContainsKey(imagePath))
                        break;
                    char letter = "DEFGHIJKLMNOPQRSTUVWXYZ".FirstOrDefault(l => !images.ContainsValue(l));
                    if (letter == '\0')
                        break;
                    images[imagePath] = letter;
                    if (Get(p, "PassThru") != null)
                        output.Add(new PSObject(imagePath, "ImagePath", imagePath));
                    break;
                case "dismount-diskimage":
                    images.Remove(Get(p, "ImagePath") ?? Get(p, "") ?? "");
                    break;
                case "get-volume":
                    // With no pipeline input this lists only the images mounted here, not every
                    // volume as the real Get-Volume does.
                    output.AddRange(images.Where(i => input == null || input.Any(o => string.Equals((string)o["ImagePath"], i.Key, StringComparison.OrdinalIgnoreCase))).Select(Volume));
                    break;
                case "select":
                case "select-object":
                    string property = Get(p, "Expand") ?? Get(p, "ExpandProperty");
                    // A missing property is skipped here, while PowerShell's -ExpandProperty
                    // writes an error for it.
                    output.AddRange((input ?? output).Select(o => o[property]).Where(v => v != null).Select(v => new PSObject(v)));
                    break;
                case "convertto-securestring":
                    // Gives the plain text back instead of a SecureString, and needs none of the
                    // -AsPlainText and -Force the real cmdlet requires for plain input.
                    output.Add(new PSObject(Get(p, "String") ?? Get(p, "")));
                    break;
                case "get-localuser":
                    // Lists only users made in this process, not the machine's accounts.
                    output.AddRange(users.Where(u => name == null || string.Equals(u.Key, name, StringComparison.OrdinalIgnoreCase)).Select(User));
                    break;
                case "new-localuser":
                    if (string.IsNullOrEmpty(name) || users.ContainsKey(name))
                        break;
                    users[name] = Get(p, "Description") ?? "";
                    output.Add(User(users.First(u => u.Key == name)));
                    break;
                case "remove-localuser":
                    users.Remove(name ?? "");
                    break;
                case "new-smbshare":
                    string sharePath = Get(p, "Path") ?? "";
                    string account = Get(p, "FullAccess");
                    bool volumeMounted = sharePath.Length >= 2 && sharePath[1] == ':' && images.ContainsValue(char.ToUpperInvariant(sharePath[0]));
                    // -FullAccess must name a user made here, so accounts such as Everyone, which
                    // New-SmbShare accepts, are refused.
                    if (string.IsNullOrEmpty(name) || shares.ContainsKey(name) || !(volumeMounted || Directory.Exists(sharePath)) || (account != null && !users.ContainsKey(account)))
                        break;
                    shares[name] = sharePath;
                    output.Add(new PSObject(name));
                    break;
                case "remove-smbshare":
                    shares.Remove(name ?? "");
                    break;
            }
            return output;
        }
    }
}

namespace System.Management.Automation.Language
{
    /// <summary>
    /// Only the ASCII apostrophe is doubled; the real method also doubles the typographic single
    /// quotes.
    /// </summary>
    public static class CodeGeneration
    {
        /// <summary>Doubles each single quote, so the value can stand inside '...'.</summary>
        public static string EscapeSingleQuotedStringContent(string value) => value.Replace("'", "''");
    }
}
