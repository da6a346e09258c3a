/*
 * Describes a source's discovered fields, their types, nullability and keys, with a UTC timestamp.
 */
using System;
using System.Collections.Generic;

namespace QualaRix.DataFlow;

public record SchemaField(string Name, string DataType, bool IsNullable = true, bool IsKey = false);

public record ConnectorSchema(string SourceName, List<SchemaField> Fields, DateTime DiscoveredUtc);
