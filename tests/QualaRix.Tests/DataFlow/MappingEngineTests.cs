/*
 * Runs MappingEngine.Apply on two rows that carry only metadata, once per mapping mode, and checks
 * the content and content type produced. FieldMap and Template give one item per row, JSON or
 * HTML; FormatExport collapses all rows into one CSV or XML file; Attachment only adds metadata.
 * It also checks which mode GetDefaultMode picks for a source and target connector pair, and that
 * a fresh config returns its input untouched.
 */
using System.Text;
using QualaRix.DataFlow;
using QualaRix.DataFlow.Connectors;

namespace QualaRix.Tests.DataFlow;

public class MappingEngineTests
{
    /// <summary>
    /// The values are chosen to hit escaping: a comma for CSV quoting and angle brackets for HTML
    /// and XML encoding.
    /// </summary>
    static DataFlowItem[] Rows() =>
    [
        new() { Name = "r1", Metadata = new() { ["id"] = "1", ["name"] = "Ann, B", ["value"] = "5" } },
        new() { Name = "r2", Metadata = new() { ["id"] = "2", ["name"] = "<Bob>", ["value"] = "7" } },
    ];

    /// <summary>
    /// Decodes an item's Content as UTF-8; only for items the mapping has given content.
    /// </summary>
    static string Text(DataFlowItem item) => Encoding.UTF8.GetString(item.Content!);

    [Fact]
    public void FieldMap_renames_transforms_and_drops_unmapped_fields()
    {
        var result = MappingEngine.Apply(Rows(), new ConnectionMappingConfig
        {
            Mode = MappingMode.FieldMap,
            FieldMappings = [new("id", "id"), new("name", "name", "upper"), new("value", "amount")],
        });

        // The JSON keeps mapping order and writes every value as a string, even the numbers.
        Assert.Equal("{\"id\":\"1\",\"name\":\"ANN, B\",\"amount\":\"5\"}", Text(result[0]));
        Assert.Equal("application/json", result[0].ContentType);
    }

    [Fact]
    public void Template_fills_known_fields_html_encoded_and_leaves_unknown_placeholders()
    {
        var result = MappingEngine.Apply(Rows(), new ConnectionMappingConfig
        {
            Mode = MappingMode.Template,
            Template = "Row: {{id}} - {{name}} {{missing}}",
        });

        // Row two: id 2, the name HTML-encoded, and the unknown placeholder kept as written.
        Assert.Equal("Row: 2 - &lt;Bob&gt; {{missing}}", Text(result[1]));
        Assert.Equal("text/html", result[1].ContentType);
    }

    [Fact]
    public void FormatExport_collapses_rows_into_one_csv_or_xml_file()
    {
        var csv = Assert.Single(MappingEngine.Apply(Rows(), new ConnectionMappingConfig { Mode = MappingMode.FormatExport, Format = DataExportFormat.Csv }));
        Assert.Equal("export.csv", csv.Name);
        // _itemCount records how many rows were collapsed into the single file.
        Assert.Equal("2", csv.Metadata["_itemCount"]);
        // Only "Ann, B" is quoted because of its comma; <Bob> passes unchanged in CSV. Lines end
        // with Environment.NewLine, so the trailing one is trimmed before splitting.
        Assert.Equal(["id,name,value", "1,\"Ann, B\",5", "2,<Bob>,7"], Text(csv).TrimEnd().Split(Environment.NewLine));

        var xml = Assert.Single(MappingEngine.Apply(Rows(), new ConnectionMappingConfig { Mode = MappingMode.FormatExport, Format = DataExportFormat.Xml }));
        Assert.Contains("<name>&lt;Bob&gt;</name>", Text(xml));
        Assert.Equal("application/xml", xml.ContentType);
        // Column names that are no XML names (a space, a leading digit) are encoded, so the file still parses.
        var columns = Assert.Single(MappingEngine.Apply([new DataFlowItem { Metadata = new() { ["First Name"] = "Ann", ["1st"] = "x" } }],
            new ConnectionMappingConfig { Mode = MappingMode.FormatExport, Format = DataExportFormat.Xml }));
        // The space in "First Name" is written as _x0020_, the XmlConvert name encoding, so the
        // element can be found by that name.
        Assert.Equal("Ann", System.Xml.Linq.XDocument.Parse(Text(columns)).Descendants("First_x0020_Name").Single().Value);
    }

    [Fact]
    public void Attachment_names_the_file_and_keeps_the_content_type()
    {
        var result = MappingEngine.Apply([new DataFlowItem { Name = "a.pdf", ContentType = "application/pdf" }],
            new ConnectionMappingConfig { Mode = MappingMode.Attachment });

        // Attachment mode copies the item's Name and ContentType into these metadata keys.
        Assert.Equal("a.pdf", result[0].Metadata["_attachmentFilename"]);
        Assert.Equal("application/pdf", result[0].Metadata["_contentType"]);
    }

    [Theory]
    [InlineData(ConnectorType.Database, ConnectorType.File, MappingMode.FormatExport)]
    [InlineData(ConnectorType.File, ConnectorType.Email, MappingMode.Attachment)]
    [InlineData(ConnectorType.Api, ConnectorType.Email, MappingMode.Template)]
    [InlineData(ConnectorType.Database, ConnectorType.Database, MappingMode.FieldMap)]
    [InlineData(ConnectorType.Kafka, ConnectorType.Email, MappingMode.PassThrough)]
    public void GetDefaultMode_follows_the_connector_pair(ConnectorType source, ConnectorType target, MappingMode expected) =>
        Assert.Equal(expected, MappingEngine.GetDefaultMode(source, target));

    [Fact]
    public void A_new_mapping_config_passes_items_through()
    {
        var rows = Rows();
        // Same, not Equal: the default config returns the input array itself, not a copy.
        Assert.Same(rows, MappingEngine.Apply(rows, new ConnectionMappingConfig()));
    }
}
