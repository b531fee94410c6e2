/*
 * Carries the id and display name read from an imported archive's environment.xml.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace AM.Data.Manager.Export
{
    [SuppressMessage("ReSharper", "CA2227", Justification = "Default serializer requires setter.")]
    public class EnvironmentInfo
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }
}
