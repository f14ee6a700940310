/*
 * Tests the domain's string mappers, quantification metadata and seed data through their static
 * entry points only. The two mappers are held to a full round trip over every enum value, and the
 * tests fix how each one treats unknown text, surrounding whitespace, null and out-of-range
 * values, which differs between them. The quantification tests pin the unit and display labels,
 * including empty ones for an undefined value. The seed tests check that ids, codes, symbols and
 * parent links in each seed list are consistent with one another.
 */
using TELSAZO.Core.Domain.Enums;
using TELSAZO.Core.Domain.Mapping;
using TELSAZO.Core.Domain.Metadata;
using TELSAZO.Core.Domain.SeedData;

namespace TELSAZO.Core.Domain.Tests;

public class BinaryAssetKeyMapperTests
{
    [Fact]
    public void EveryKeyRoundTripsThroughItsStorageString()
    {
        Assert.Equal("primary-image", BinaryAssetKeyMapper.ToKeyString(BinaryAssetKey.PrimaryImage));
        // Looping over every enum value means a value added without a storage string fails here,
        // either by throwing or by mapping back to a different value.
        foreach (var key in Enum.GetValues<BinaryAssetKey>())
            Assert.Equal(key, BinaryAssetKeyMapper.FromKeyString(BinaryAssetKeyMapper.ToKeyString(key)));
    }

    [Theory]
    [InlineData("banner")]
    [InlineData(" thumbnail")]
    [InlineData("Thumbnail")]
    public void UnknownOrUntrimmedKeysAreRejected(string text)
    {
        // Case and whitespace both count for asset keys, so " thumbnail" and "Thumbnail" are
        // rejected, unlike the owner-type mapper, which trims.
        Assert.Throws<ArgumentException>(() => BinaryAssetKeyMapper.FromKeyString(text));
        Assert.False(BinaryAssetKeyMapper.TryFromKeyString(text, out var result));
        // A failed parse leaves Default in the out value.
        Assert.Equal(BinaryAssetKey.Default, result);
    }

    [Fact]
    public void NullKeyIsNotRecognisedAndUndefinedValueHasNoString()
    {
        Assert.False(BinaryAssetKeyMapper.TryFromKeyString(null!, out _));
        // 99 is not a defined key, so the mapper throws instead of returning some fallback string.
        Assert.Throws<ArgumentOutOfRangeException>(() => BinaryAssetKeyMapper.ToKeyString((BinaryAssetKey)99));
    }
}

public class BinaryAssetOwnerTypeMapperTests
{
    [Fact]
    public void EveryOwnerTypeRoundTripsAndSurroundingWhitespaceIsTrimmed()
    {
        // Each storage string is padded with two spaces and a tab, so the round trip passes only
        // if parsing trims the input first.
        foreach (var type in Enum.GetValues<BinaryAssetOwnerType>())
            Assert.Equal(type, BinaryAssetOwnerTypeMapper.FromKeyString($"  {BinaryAssetOwnerTypeMapper.ToKeyString(type)}\t"));
    }

    [Fact]
    public void NullAndUnknownOwnerTypesFail()
    {
        Assert.Throws<ArgumentNullException>(() => BinaryAssetOwnerTypeMapper.FromKeyString(null!));
        Assert.Throws<ArgumentException>(() => BinaryAssetOwnerTypeMapper.FromKeyString("plant"));
        Assert.False(BinaryAssetOwnerTypeMapper.TryFromKeyString("Garden", out var result));
        // SurveyedVegetation is what the out value holds after a failed parse.
        Assert.Equal(BinaryAssetOwnerType.SurveyedVegetation, result);
        Assert.Throws<ArgumentOutOfRangeException>(() => BinaryAssetOwnerTypeMapper.ToKeyString((BinaryAssetOwnerType)42));
    }
}

public class QuantificationMethodMetaTests
{
    [Theory]
    [InlineData(QuantificationMethod.Item, "ea", "Item (each)", true)]
    [InlineData(QuantificationMethod.Area, "m²", "Area (m²)", true)]
    [InlineData(QuantificationMethod.Volume, "m³", "Volume (m³)", true)]
    [InlineData(QuantificationMethod.Length, "lm", "Length (lm)", true)]
    [InlineData(QuantificationMethod.Service, "allow", "Service (allowance)", false)]
    [InlineData((QuantificationMethod)77, "", "", true)]
    public void LabelsAndGeometryDriving(QuantificationMethod method, string unit, string display, bool geometryDriven)
    {
        Assert.Equal(unit, QuantificationMethodMeta.UnitLabel(method));
        Assert.Equal(display, QuantificationMethodMeta.DisplayName(method));
        Assert.Equal(geometryDriven, QuantificationMethodMeta.IsGeometryDriven(method));
    }

    [Fact]
    public void CostBasisWinsOverTheFallbackMethod()
    {
        // A non-null cost basis (Volume) gives the unit and the fallback is ignored; with null,
        // the fallback Length gives "lm".
        Assert.Equal("m³", QuantificationMethodMeta.CostBasisUnitLabel(QuantificationMethod.Volume, QuantificationMethod.Item));
        Assert.Equal("lm", QuantificationMethodMeta.CostBasisUnitLabel(null, QuantificationMethod.Length));
    }
}

public class SeedDataTests
{
    [Fact]
    public void ScheduleCategoriesHaveUniqueIdsAndEveryParentExists()
    {
        var categories = ScheduleCategorySeeds.All();
        var ids = categories.Select(c => c.Id).ToHashSet();
        Assert.Equal(categories.Count, ids.Count);
        Assert.Equal(categories.Count, categories.Select(c => c.Code).Distinct().Count());
        // Every parent id must be the id of another category in the same list.
        Assert.All(categories.Where(c => c.ParentId is not null), c => Assert.Contains(c.ParentId!.Value, ids));
        // Exactly one category is an annotation, and its id is -1.
        Assert.Equal(new[] { -1 }, categories.Where(c => c.IsAnnotation).Select(c => c.Id));
    }

    [Fact]
    public void LookupSeedsHaveUniqueIdsAndSortOrder()
    {
        var approvals = ApprovalTypeSeeds.All();
        Assert.Equal(approvals.Count, approvals.Select(a => a.Id).Distinct().Count());
        var units = UnitOfMeasureSeeds.All();
        // The units must already be listed in ascending SortOrder.
        Assert.Equal(units.Select(u => u.SortOrder).Order(), units.Select(u => u.SortOrder));
        Assert.Equal(units.Count, units.Select(u => u.Symbol).Distinct().Count());
        Assert.Single(ClassificationSystemSeeds.All());
    }

    [Fact]
    public void ProjectSettingsSeedIsTheSingletonWithDefaults()
    {
        // There must be exactly one settings row, and its id must equal both Default().Id and the
        // entity's SingletonId.
        var settings = Assert.Single(ProjectSettingsSeeds.All());
        Assert.Equal(ProjectSettingsSeeds.Default().Id, settings.Id);
        Assert.Equal(Entities.ProjectSettings.SingletonId, settings.Id);
        Assert.Equal(ReportUnits.Millimeters, settings.DefaultReportUnits);
        Assert.Equal(50, settings.DefaultReportModelScale);
    }
}
