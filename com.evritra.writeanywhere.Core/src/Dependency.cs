namespace com.evritra.writeanywhere.Core
{
    /// <summary>
    /// A rule between the fields of a target application: when the source field's condition holds,
    /// the target field (or "all" fields) is enabled or disabled.
    /// </summary>
    public class Dependency
    {
        public Source Source { get; set; }
        public Target Target { get; set; }
    }

    /// <summary>
    /// The field a dependency watches, by name, and its condition: ConditionLHS names a pattern
    /// property ("Value.IsReadOnly") or an element property ("IsEnabledProperty"), ConditionRHS the value.
    /// </summary>
    public class Source
    {
        public string Name { get; set; }
        public string ConditionLHS { get; set; }
        public string ConditionRHS { get; set; }
    }

    /// <summary>The field a dependency acts on, by name ("all" for every field), and the effect: "enable" or "disable".</summary>
    public class Target
    {
        public string Name { get; set; }
        public string Effect { get; set; }
    }
}
