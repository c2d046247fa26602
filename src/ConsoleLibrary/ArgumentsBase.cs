/*
 * Reflection over the public instance fields marked with ParameterAttribute drives both parsing
 * and the usage text, so a new field with the attribute is accepted and listed with no other
 * change. Parse matches each argument to a field by name or alias, converts its text according to
 * the field's type, stores it, and then checks the required fields. Every failure is an
 * ArgumentException whose message names the argument at fault. GetUsage builds a one-line synopsis
 * and then an aligned table from the same field list, leaving out the hidden fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace ConsoleLibrary
{
    /// <summary>
    /// Base of a tool's arguments: its [Parameter] fields are filled from the command line.
    /// </summary>
    public abstract class ArgumentsBase
    {
        /// <summary>
        /// Because this field is declared here, every arguments class accepts /Verbose, and
        /// GetParameters places it after the tool's own parameters.
        /// </summary>
        [Parameter("Displays verbose output.")]
        public bool Verbose;

        /// <summary>
        /// Fields without the attribute are dropped. OrderBy is a stable sort, so within each group
        /// the fields keep the order in which reflection returned them.
        /// </summary>
        private IEnumerable<KeyValuePair<FieldInfo, ParameterAttribute>> GetParameters()
        {
            // Base class fields come last, so a tool's own parameters lead the usage.
            return GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)
                .OrderBy(f => f.DeclaringType == typeof(ArgumentsBase) ? 1 : 0)
                .Select(f => new KeyValuePair<FieldInfo, ParameterAttribute>(f, f.GetCustomAttribute<ParameterAttribute>()))
                .Where(p => p.Value != null);
        }

        /// <summary>
        /// When ParameterName is not set, the field name is used, so a field named CollectionUrl
        /// with no ParameterName would be given as /CollectionUrl.
        /// </summary>
        private static string NameOf(KeyValuePair<FieldInfo, ParameterAttribute> parameter)
        {
            return parameter.Value.ParameterName ?? parameter.Key.Name;
        }

        /// <summary>
        /// Fills the fields from arguments of the form /name:value or -name=value; names and
        /// aliases are case-insensitive. Throws an <see cref="ArgumentException"/> naming what is
        /// wrong or missing.
        /// </summary>
        internal void Parse(IEnumerable<string> args)
        {
            // The list is built once because it is searched for every argument and then walked
            // again for the required check.
            var parameters = GetParameters().ToList();
            // This set records which fields were set, for the required check. A parameter given
            // twice keeps its later value and appears here once.
            var given = new HashSet<FieldInfo>();

            foreach (string arg in args)
            {
                // A lone "/" or "-" and a bare word such as "foo" are rejected here.
                if (arg.Length < 2 || (arg[0] != '/' && arg[0] != '-'))
                {
                    throw new ArgumentException("Unrecognized argument: " + arg);
                }

                int separator = arg.IndexOfAny(new[] { ':', '=' });
                string name = separator < 0 ? arg.Substring(1) : arg.Substring(1, separator - 1);
                string value = separator < 0 ? null : arg.Substring(separator + 1);

                // Names and aliases are both compared ignoring case. If two fields match, the
                // first one in GetParameters order wins.
                var parameter = parameters.FirstOrDefault(p =>
                    String.Equals(NameOf(p), name, StringComparison.OrdinalIgnoreCase)
                    || String.Equals(p.Value.Alias, name, StringComparison.OrdinalIgnoreCase));
                // FirstOrDefault returns a default pair with a null Key when nothing matched.
                if (parameter.Key == null)
                {
                    throw new ArgumentException("Unrecognized argument: " + arg);
                }

                // ConvertValue throws on bad text. Fields set by earlier arguments stay set when
                // that happens.
                parameter.Key.SetValue(this, ConvertValue(parameter.Key.FieldType, NameOf(parameter), value));
                given.Add(parameter.Key);
            }

            foreach (var parameter in parameters)
            {
                // This check runs only after every argument has been read, so argument order does
                // not matter.
                if (parameter.Value.Required && !given.Contains(parameter.Key))
                {
                    throw new ArgumentException("Missing required argument: /" + NameOf(parameter));
                }
            }
        }

        /// <summary>
        /// A bool with no value is a bare switch and becomes true. Otherwise it takes "true" or
        /// "false" in any case. "/verbose:" gives an empty value, which fails TryParse and reaches
        /// the invalid-value throw at the end.
        /// </summary>
        private static object ConvertValue(Type type, string name, string value)
        {
            if (type == typeof(bool))
            {
                bool flag;
                if (value == null)
                {
                    return true;
                }
                if (Boolean.TryParse(value, out flag))
                {
                    return flag;
                }
            }
            else if (String.IsNullOrEmpty(value))
            {
                // Non-bool types need text, so "/c" and "/c:" both fail here.
                throw new ArgumentException("Missing value for argument: /" + name);
            }
            else if (type == typeof(string))
            {
                return value;
            }
            else if (type == typeof(int) || type == typeof(int?))
            {
                int number;
                // The invariant culture with Integer style allows a leading sign and surrounding
                // spaces. "1,000" and values beyond the Int32 range fail.
                if (Int32.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                {
                    return number;
                }
            }
            else if (type == typeof(Uri))
            {
                Uri uri;
                // Only absolute URIs are accepted, so a relative path such as "collection" fails.
                if (Uri.TryCreate(value, UriKind.Absolute, out uri))
                {
                    return uri;
                }
            }

            // This is also reached for any field type not handled above. A double field, for
            // example, always fails here.
            throw new ArgumentException("Invalid value for argument /" + name + ": " + value);
        }

        /// <summary>
        /// The usage text: the command line, then each parameter that is not hidden with its
        /// alias, description and example.
        /// </summary>
        internal string GetUsage(string exeName)
        {
            // Hidden parameters are removed only here; Parse still uses the full list.
            var parameters = GetParameters().Where(p => !p.Value.Hidden).ToList();
            var usage = new StringBuilder();

            usage.Append("Usage: " + exeName);
            foreach (var parameter in parameters)
            {
                string text = FormatParameter(parameter);
                // Required parameters appear bare and optional ones in brackets, e.g. "Usage:
                // Tool.exe /Collection:<URL> [/Verbose]".
                usage.Append(parameter.Value.Required ? " " + text : " [" + text + "]");
            }
            usage.AppendLine();
            usage.AppendLine();

            foreach (var parameter in parameters)
            {
                string text = "  " + FormatParameter(parameter);
                if (!String.IsNullOrEmpty(parameter.Value.Alias))
                {
                    text += " (/" + parameter.Value.Alias + ")";
                }
                // The left column is padded to 32 characters and followed by a space, so
                // descriptions start at column 33, which matches the 33 spaces before the example
                // line. A longer left column pushes its description further right.
                usage.AppendLine(text.PadRight(32) + " " + parameter.Value.Description);
                if (!String.IsNullOrEmpty(parameter.Value.ExampleUsage))
                {
                    usage.AppendLine(new string(' ', 33) + parameter.Value.ExampleUsage);
                }
            }

            return usage.ToString();
        }

        private static string FormatParameter(KeyValuePair<FieldInfo, ParameterAttribute> parameter)
        {
            if (parameter.Key.FieldType == typeof(bool))
            {
                return "/" + NameOf(parameter);
            }
            // Non-bool parameters show ValueName, or "<value>" when it is not set.
            return "/" + NameOf(parameter) + ":" + (parameter.Value.ValueName ?? "<value>");
        }
    }
}
