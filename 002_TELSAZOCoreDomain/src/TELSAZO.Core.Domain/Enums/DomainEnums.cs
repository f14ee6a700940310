/*
 * Domain enumerations whose members take values counting up from zero, so the first member of each
 * is its default.
 */
namespace TELSAZO.Core.Domain.Enums;

public enum DrawingRepresentationType { None }

public enum QuantificationMethod { Item, Area, Volume, Length, Service }

public enum ReportUnits { Millimeters }

public enum RecordEntryType { Note }

public enum ReferenceFilePurpose { None }

public enum BinaryAssetKey { Default, Thumbnail, PrimaryImage }

public enum BinaryAssetOwnerType { SurveyedVegetation, Plant, Project, LegendItem }
