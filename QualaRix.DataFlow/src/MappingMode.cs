/*
 * Names five mapping modes; PassThrough, value zero, is the default.
 */
namespace QualaRix.DataFlow;

public enum MappingMode
{
    PassThrough,
    FieldMap,
    Template,
    Attachment,
    FormatExport
}
