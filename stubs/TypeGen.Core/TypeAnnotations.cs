// Stand-in for the TypeGen.Core package (not served here): the attributes that mark types and
// members for TypeGen's TypeScript export. They carry no behaviour; nothing here generates code.
namespace TypeGen.Core.TypeAnnotations;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
public sealed class ExportTsInterfaceAttribute : Attribute;

[AttributeUsage(AttributeTargets.Enum)]
public sealed class ExportTsEnumAttribute : Attribute;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public sealed class TsOptionalAttribute : Attribute;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method)]
public sealed class TsIgnoreAttribute : Attribute;
