using System;

namespace ConsoleLibrary
{
    /// <summary>
    /// Marks a field of an <see cref="ArgumentsBase"/> class as a command-line parameter,
    /// given as /name:value or -name=value (a bool switch by its name alone).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class ParameterAttribute : Attribute
    {
        public ParameterAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; private set; }

        /// <summary>
        /// The name on the command line; the field's name when not set.
        /// </summary>
        public string ParameterName { get; set; }

        public string Alias { get; set; }

        /// <summary>
        /// Shown in the usage after the name, e.g. &lt;URL&gt;.
        /// </summary>
        public string ValueName { get; set; }

        /// <summary>
        /// Shown in the usage below the description.
        /// </summary>
        public string ExampleUsage { get; set; }

        public bool Required { get; set; }

        /// <summary>
        /// Hidden parameters are accepted but left out of the usage.
        /// </summary>
        public bool Hidden { get; set; }
    }
}
