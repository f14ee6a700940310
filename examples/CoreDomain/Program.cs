// Prints the domain model's seed data, key mappings and quantification labels.
using TELSAZO.Core.Domain.Enums;
using TELSAZO.Core.Domain.Mapping;
using TELSAZO.Core.Domain.Metadata;
using TELSAZO.Core.Domain.SeedData;

Console.WriteLine("Schedule categories:");
var categories = ScheduleCategorySeeds.All();
// Prints two levels only: each category with no ParentId, then the categories whose ParentId is
// that category's Id; Code is left-aligned in five characters.
foreach (var parent in categories.Where(c => c.ParentId is null))
{
    Console.WriteLine($"  {parent.Code,-5} {parent.Title}{(parent.IsAnnotation ? " (annotation)" : "")}");
    foreach (var child in categories.Where(c => c.ParentId == parent.Id))
        Console.WriteLine($"    {child.Code,-5} {child.Title}");
}

Console.WriteLine("Approval types: " + string.Join(", ", ApprovalTypeSeeds.All().Select(a => a.Name)));
Console.WriteLine("Classification systems: " + string.Join(", ", ClassificationSystemSeeds.All().Select(s => s.Name)));
Console.WriteLine("Units of measure: " + string.Join(", ", UnitOfMeasureSeeds.All().Select(u => $"{u.Name} ({u.Symbol})")));
var settings = ProjectSettingsSeeds.Default();
Console.WriteLine($"Project settings: scale 1:{settings.DefaultReportModelScale}, font {settings.DefaultFontSizeMm} mm, units {settings.DefaultReportUnits}, assets '{settings.AssetsRelativePath}'");

Console.WriteLine("Binary asset keys:");
// Turns each key into its string and parses it back, so a key whose round trip fails shows up as a
// mismatch or an exception.
foreach (var key in Enum.GetValues<BinaryAssetKey>())
{
    var text = BinaryAssetKeyMapper.ToKeyString(key);
    Console.WriteLine($"  {key} -> \"{text}\" -> {BinaryAssetKeyMapper.FromKeyString(text)}");
}
Console.WriteLine("Binary asset owner types:");
foreach (var type in Enum.GetValues<BinaryAssetOwnerType>())
{
    // The key string is wrapped in spaces before parsing, to show how FromKeyString handles
    // surrounding whitespace.
    var text = BinaryAssetOwnerTypeMapper.ToKeyString(type);
    Console.WriteLine($"  {type} -> \"{text}\" -> {BinaryAssetOwnerTypeMapper.FromKeyString(" " + text + " ")}");
}
try
{
    // This string is not a key, so FromKeyString throws, and the ArgumentException message is
    // printed.
    BinaryAssetKeyMapper.FromKeyString("banner");
}
catch (ArgumentException ex)
{
    Console.WriteLine($"Unknown key: {ex.Message}");
}
// Interpolation arguments are evaluated left to right, so TryFromKeyString has assigned fallback
// before fallback is printed next to the returned bool.
Console.WriteLine($"TryFromKeyString(\"banner\"): {BinaryAssetKeyMapper.TryFromKeyString("banner", out var fallback)} ({fallback})");

Console.WriteLine("Quantification methods:");
foreach (var method in Enum.GetValues<QuantificationMethod>())
    Console.WriteLine($"  {QuantificationMethodMeta.DisplayName(method),-20} unit '{QuantificationMethodMeta.UnitLabel(method)}', geometry-driven: {QuantificationMethodMeta.IsGeometryDriven(method)}");
// Calls CostBasisUnitLabel once with two methods and once with null as the first argument.
Console.WriteLine($"Cost basis Area over Item: '{QuantificationMethodMeta.CostBasisUnitLabel(QuantificationMethod.Area, QuantificationMethod.Item)}'; none over Length: '{QuantificationMethodMeta.CostBasisUnitLabel(null, QuantificationMethod.Length)}'");
