/*
 * Builds a random set of demo pipeline definitions once, at construction, and then hands out fake
 * execution snapshots on request, without running any connector. The constructor seeds a shared
 * Random and calls GenerateFlows. GenerateFlows shuffles the flow names and gives each flow two to
 * four steps with ports and connector configs. It chains each step to the previous one with a
 * connection. NextSnapshot picks a flow at random, advances that flow's status in a per-flow
 * dictionary, and fills step results with random counts that fit the new status.
 */
using System.Text.Json;
using QualaRix.DataFlow.Connectors;

namespace QualaRix.DataFlow;

/// <summary>
/// Generates synthetic DataFlow definitions and execution snapshots for UI demo purposes.
/// Does NOT execute real connectors — produces believable-looking results only.
/// </summary>
public sealed class SyntheticFlowGenerator
{
    /// <summary>
    /// Pool of flow names. GenerateFlows draws a shuffled subset from it, so names within one
    /// generator never repeat.
    /// </summary>
    private static readonly string[] FlowNames =
    [
        "Daily Invoice Import", "Customer Data Sync", "Log Archive Pipeline",
        "Report Generation", "Email Attachment Extractor", "Database Backup Export",
        "API Data Collector", "File Migration Job"
    ];

    /// <summary>
    /// Step names are assigned by step position index, not by the step's connector type.
    /// </summary>
    private static readonly string[] StepNames =
    [
        "Fetch from source", "Filter attachments", "Transform data",
        "Write to destination", "Archive processed", "Send notification"
    ];

    /// <summary>
    /// Single source of every random choice, both during flow generation and in NextSnapshot, so a
    /// fixed seed repeats the same sequence of choices; timestamps still come from the current
    /// clock.
    /// </summary>
    private readonly Random _rng;
    private readonly List<DataFlowDefinition> _flows;
    /// <summary>
    /// Holds the last status handed out for each flow Id; a flow absent from this map counts as
    /// Pending.
    /// </summary>
    private readonly Dictionary<string, FlowExecutionStatus> _flowStates = new();

    /// <summary>
    /// A null seed gives a time-dependent sequence, while a given seed makes the generated flows
    /// repeatable.
    /// </summary>
    public SyntheticFlowGenerator(int? seed = null)
    {
        _rng = seed.HasValue ? new Random(seed.Value) : new Random();
        _flows = GenerateFlows();
    }

    /// <summary>Returns all generated synthetic flows.</summary>
    public List<DataFlowDefinition> GetFlows() => _flows;

    /// <summary>Returns the next execution snapshot in the state machine progression.</summary>
    public FlowExecutionSnapshot NextSnapshot()
    {
        // Picks uniformly among all flows, so one flow can advance several times in a row while
        // others stay where they are.
        var flow = _flows[_rng.Next(_flows.Count)];

        // State transition for this flow
        var currentState = _flowStates.GetValueOrDefault(flow.Id, FlowExecutionStatus.Pending);
        // Each flow cycles from Pending to Running, then to Completed when NextDouble exceeds 0.15
        // (about 85% of the time) or to Failed otherwise, and from either of those back to
        // Pending.
        var newState = currentState switch
        {
            FlowExecutionStatus.Pending    => FlowExecutionStatus.Running,
            FlowExecutionStatus.Running    => _rng.NextDouble() > 0.15 ? FlowExecutionStatus.Completed : FlowExecutionStatus.Failed,
            _                               => FlowExecutionStatus.Pending // restart the flow
        };
        // The new status is stored before the results are built, so the next pick of this flow
        // continues from it.
        _flowStates[flow.Id] = newState;

        // Every step gets the flow's new status. Read and filtered counts are zero only while
        // Pending; Next(10, 500) yields 10 to 499. The written count is nonzero only when
        // Completed, and there is an error message only when Failed. Each step starts 1 to 29
        // seconds before now.
        var stepResults = flow.Steps.Select(step => new StepExecutionResult
        {
            StepId = step.Id,
            StepName = step.Name,
            Status = newState,
            ItemsRead = newState != FlowExecutionStatus.Pending ? _rng.Next(10, 500) : 0,
            ItemsFiltered = newState != FlowExecutionStatus.Pending ? _rng.Next(0, 50) : 0,
            ItemsWritten = newState == FlowExecutionStatus.Completed ? _rng.Next(10, 450) : 0,
            ErrorMessage = newState == FlowExecutionStatus.Failed ? GetRandomError() : null,
            StartedUtc = DateTime.UtcNow.AddSeconds(-_rng.Next(1, 30)),
            CompletedUtc = newState is FlowExecutionStatus.Completed or FlowExecutionStatus.Failed ? DateTime.UtcNow : null
        }).ToList();

        // The snapshot starts at the earliest step start: steps started 5, 12 and 20 seconds ago
        // give a start 20 seconds ago. A completion time is set only for Completed or Failed.
        return new FlowExecutionSnapshot
        {
            FlowId = flow.Id,
            FlowName = flow.Name,
            Status = newState,
            StepResults = stepResults,
            StartedUtc = stepResults.Min(s => s.StartedUtc),
            CompletedUtc = newState is FlowExecutionStatus.Completed or FlowExecutionStatus.Failed ? DateTime.UtcNow : null
        };
    }

    // === Private generation methods ===

    private List<DataFlowDefinition> GenerateFlows()
    {
        // The upper bound of Next is exclusive, so with eight names this yields three to eight
        // flows.
        var count = _rng.Next(3, FlowNames.Length + 1);
        // Ordering by a fresh random key per name shuffles the names, and taking the first count
        // keeps them distinct.
        return FlowNames.OrderBy(_ => _rng.Next()).Take(count).Select((name, i) =>
        {
            // Two to four steps per flow, again because the upper bound is exclusive.
            var stepCount = _rng.Next(2, 5);
            var steps = new List<DataFlowStep>();
            var connections = new List<DataFlowConnection>();

            for (var s = 0; s < stepCount; s++)
            {
                // The first step gets a source type and the last a target type. A middle step
                // becomes a Filter or another source type with roughly equal odds, and a two-step
                // flow has no middle.
                var type = s == 0 ? PickSourceType()
                         : s == stepCount - 1 ? PickTargetType()
                         : _rng.NextDouble() > 0.5 ? ConnectorType.Filter : PickSourceType();

                // A Filter step shares one config instance between its in and out ports.
                var ports = CreateDefaultPorts(type);
                if (type == ConnectorType.Filter)
                {
                    var filterConfig = new FilterConnectorConfig { Name = "File Filter", Type = ConnectorType.Filter, Pattern = "*.csv" };
                    SetPortConfig(ports, PortDirection.In, filterConfig);
                    SetPortConfig(ports, PortDirection.Out, filterConfig);
                }
                else if (type == ConnectorType.Router)
                {
                    var routerConfig = new RouterConnectorConfig
                    {
                        Name = "Content Router",
                        Type = ConnectorType.Router,
                        Routes = [
                            new() { Name = "CSV", Filters = [new() { Pattern = "*.csv" }] },
                            new() { Name = "XML", Filters = [new() { Pattern = "*.xml" }] }
                        ]
                    };
                    SetPortConfig(ports, PortDirection.In, routerConfig);
                }
                else
                {
                    // A non-filter step gets a source-style config on its in port. Only the last
                    // step also sets a target-style config on its out port.
                    SetPortConfig(ports, PortDirection.In, GenerateConnectorConfig(type, isSource: true));
                    if (s == stepCount - 1) SetPortConfig(ports, PortDirection.Out, GenerateConnectorConfig(type, isSource: false));
                }

                // The canvas X position advances by 280 per step, and Y alternates between 100 and
                // 180, so step 2 lands at (660, 100) and step 1 at (380, 180). Only the first step
                // carries a glob filter.
                var step = new DataFlowStep
                {
                    Name = StepNames[s % StepNames.Length],
                    Order = s,
                    Filters = s == 0 ? [new DataFlowFilter { Pattern = "*.csv", Type = FilterType.Glob }] : [],
                    Ports = ports,
                    CanvasX = 100 + s * 280,
                    CanvasY = 100 + (s % 2) * 80
                };
                steps.Add(step);

                // Each step after the first is linked from the previous step, which forms a single
                // straight chain.
                if (s > 0)
                {
                    var prevStep = steps[s - 1];
                    // Uses the previous step's first Out port and this step's first In port. The
                    // Filter and default port sets each have exactly one of each.
                    var srcPort = prevStep.Ports.FirstOrDefault(p => p.Direction == PortDirection.Out);
                    var tgtPort = step.Ports.FirstOrDefault(p => p.Direction == PortDirection.In);

                    if (srcPort != null && tgtPort != null)
                    {
                        var sourceType = prevStep.StepType;
                        var targetType = step.StepType;
                        // The mapping mode comes from MappingEngine based on the two step types. A
                        // PassThrough mode leaves Mapping null.
                        var defaultMode = MappingEngine.GetDefaultMode(sourceType, targetType);

                        ConnectionMappingConfig? mapping = null;
                        if (defaultMode != MappingMode.PassThrough)
                        {
                            // Only the member that matches the mode is filled: field list for
                            // FieldMap, template for Template, format for FormatExport. The others
                            // stay empty or null.
                            mapping = new ConnectionMappingConfig
                            {
                                Mode = defaultMode,
                                FieldMappings = defaultMode == MappingMode.FieldMap
                                    ? [
                                        new FieldMapping("id", "id"),
                                        new FieldMapping("name", "name"),
                                        new FieldMapping("value", "amount")
                                      ]
                                    : [],
                                Template = defaultMode == MappingMode.Template
                                    ? "Row: {{id}} - {{name}} ({{value}})"
                                    : null,
                                Format = defaultMode == MappingMode.FormatExport
                                    ? DataExportFormat.Csv
                                    : null
                            };
                        }

                        connections.Add(new DataFlowConnection
                        {
                            SourceStepId = prevStep.Id,
                            SourcePortId = srcPort.Id,
                            TargetStepId = step.Id,
                            TargetPortId = tgtPort.Id,
                            Mapping = mapping
                        });
                    }
                }
            }

            // About 80% of flows are enabled. The created date is 1 to 89 days ago and the
            // modified date 0 to 6 days ago, each drawn independently.
            return new DataFlowDefinition
            {
                Name = name,
                Description = $"Synthetic flow for demo: {name}",
                Steps = steps,
                Connections = connections,
                IsEnabled = _rng.NextDouble() > 0.2,
                CronExpression = GetRandomCron(),
                CreatedUtc = DateTime.UtcNow.AddDays(-_rng.Next(1, 90)),
                ModifiedUtc = DateTime.UtcNow.AddDays(-_rng.Next(0, 7))
            };
        }).ToList();
    }

    /// <summary>Creates the default port set for a connector type.</summary>
    public static List<StepPort> CreateDefaultPorts(ConnectorType type, RouterMode routerMode = RouterMode.Split) => type switch
    {
        ConnectorType.Filter => 
        [
            new StepPort { Name = "in",    Direction = PortDirection.In,    Edge = StepPortEdge.Left,   Offset = 0.5 },
            new StepPort { Name = "out",   Direction = PortDirection.Out,   Edge = StepPortEdge.Right,      Offset = 0.5 },
            new StepPort { Name = "error", Direction = PortDirection.Error, Edge = StepPortEdge.Bottom, Offset = 0.5 }
        ],
        ConnectorType.Router when routerMode == RouterMode.Merge =>
        [
            new StepPort { Name = "source-1", Direction = PortDirection.In,    Edge = StepPortEdge.Left,   Offset = 0.33 },
            new StepPort { Name = "source-2", Direction = PortDirection.In,    Edge = StepPortEdge.Left,   Offset = 0.67 },
            new StepPort { Name = "out",      Direction = PortDirection.Out,   Edge = StepPortEdge.Right,      Offset = 0.5  },
            new StepPort { Name = "error",    Direction = PortDirection.Error, Edge = StepPortEdge.Bottom, Offset = 0.5  }
        ],
        ConnectorType.Router =>
        [
            new StepPort { Name = "in",      Direction = PortDirection.In,    Edge = StepPortEdge.Left,   Offset = 0.5  },
            new StepPort { Name = "route-1", Direction = PortDirection.Out,   Edge = StepPortEdge.Right,      Offset = 0.33 },
            new StepPort { Name = "route-2", Direction = PortDirection.Out,   Edge = StepPortEdge.Right,      Offset = 0.67 },
            new StepPort { Name = "error",   Direction = PortDirection.Error, Edge = StepPortEdge.Bottom, Offset = 0.5  }
        ],
        _ =>
        [
            new StepPort { Name = "in",    Direction = PortDirection.In,    Edge = StepPortEdge.Left,   Offset = 0.5 },
            new StepPort { Name = "out",   Direction = PortDirection.Out,   Edge = StepPortEdge.Right,      Offset = 0.5 },
            new StepPort { Name = "error", Direction = PortDirection.Error, Edge = StepPortEdge.Bottom, Offset = 0.5 }
        ]
    };

    /// <summary>
    /// Replaces the first port with the given direction by a with-copy whose Config is set. If no
    /// port has that direction, the list is left unchanged.
    /// </summary>
    private static void SetPortConfig(
        List<StepPort> ports, PortDirection direction, ConnectorConfig config)
    {
        var idx = ports.FindIndex(p => p.Direction == direction);
        if (idx >= 0) ports[idx] = ports[idx] with { Config = config };
    }

    /// <summary>
    /// The source pool covers every connector type except Filter and Router.
    /// </summary>
    private ConnectorType PickSourceType()
    {
        ConnectorType[] sourceTypes =
        [
            ConnectorType.Email, ConnectorType.File, ConnectorType.FtpSftp,
            ConnectorType.Database, ConnectorType.Api, ConnectorType.Webhook,
            ConnectorType.Kafka, ConnectorType.AzureEventHub, ConnectorType.AzureFunction
        ];
        return sourceTypes[_rng.Next(sourceTypes.Length)];
    }

    /// <summary>
    /// The target pool leaves out Email, Webhook and Kafka as well as Filter and Router.
    /// </summary>
    private ConnectorType PickTargetType()
    {
        ConnectorType[] targetTypes =
        [
            ConnectorType.File, ConnectorType.FtpSftp, ConnectorType.Database,
            ConnectorType.Api, ConnectorType.AzureEventHub, ConnectorType.AzureFunction
        ];
        return targetTypes[_rng.Next(targetTypes.Length)];
    }

    /// <summary>
    /// isSource switches names, paths, endpoints, database operation mode and HTTP verbs between
    /// read and write variants, while the Webhook and Kafka configs ignore it. A source database
    /// gets a query with no table, and a target gets a table with no query. Any type without its
    /// own arm, Api included, falls through to an ApiConnectorConfig typed as Api.
    /// </summary>
    private ConnectorConfig GenerateConnectorConfig(ConnectorType type, bool isSource) => type switch
    {
        ConnectorType.Email => new EmailConnectorConfig
        {
            Name = isSource ? "IMAP Inbox" : "SMTP Outbox",
            Type = ConnectorType.Email,
            Host = "mail.example.com",
            Username = "demo@example.com"
        },
        ConnectorType.File => new FileConnectorConfig
        {
            Name = isSource ? "Input Directory" : "Output Directory",
            Type = ConnectorType.File,
            Path = isSource ? "/data/incoming" : "/data/processed",
            FilePattern = "*.csv"
        },
        ConnectorType.FtpSftp => new FtpSftpConnectorConfig
        {
            Name = isSource ? "SFTP Source" : "SFTP Destination",
            Type = ConnectorType.FtpSftp,
            Host = "sftp.example.com",
            Username = "demo"
        },
        ConnectorType.Database => new DatabaseConnectorConfig
        {
            Name = isSource ? "Source Database" : "Target Database",
            Type = ConnectorType.Database,
            Provider = DatabaseProvider.PostgreSql,
            OperationMode = isSource ? DatabaseOperationMode.Query : DatabaseOperationMode.TableWrite,
            Query = isSource ? "SELECT * FROM orders WHERE processed = false" : null,
            Table = !isSource ? "processed_orders" : null,
            Schema = "public"
        },
        ConnectorType.Webhook => new WebhookConnectorConfig
        {
            Name = "Webhook Listener",
            Type = ConnectorType.Webhook,
            ListenPath = "/webhooks/orders"
        },
        ConnectorType.Kafka => new KafkaConnectorConfig
        {
            Name = "Kafka Consumer",
            Type = ConnectorType.Kafka,
            BrokerList = "kafka.example.com:9092",
            Topic = "orders",
            GroupId = "dataflow-consumer"
        },
        ConnectorType.AzureEventHub => new AzureEventHubConnectorConfig
        {
            Name = isSource ? "EventHub Source" : "EventHub Target",
            Type = ConnectorType.AzureEventHub,
            HubName = "events",
            ConsumerGroup = "$Default"
        },
        ConnectorType.AzureFunction => new AzureFunctionConnectorConfig
        {
            Name = isSource ? "Function Trigger" : "Function Output",
            Type = ConnectorType.AzureFunction,
            FunctionUrl = "https://myfunc.azurewebsites.net/api/process",
            HttpMethod = isSource ? "GET" : "POST"
        },
        _ => new ApiConnectorConfig
        {
            Name = isSource ? "API Source" : "API Target",
            Type = ConnectorType.Api,
            BaseUrl = "https://api.example.com",
            Endpoint = isSource ? "/data/export" : "/data/import",
            HttpMethod = isSource ? "GET" : "POST"
        }
    };

    /// <summary>
    /// Picks one of five fixed schedule strings uniformly.
    /// </summary>
    private string GetRandomCron()
    {
        string[] expressions = ["0 */6 * * *", "0 0 * * *", "*/30 * * * *", "0 2 * * 1", "0 8 * * 1-5"];
        return expressions[_rng.Next(expressions.Length)];
    }

    /// <summary>
    /// Picks one of seven fixed messages uniformly. NextSnapshot calls it only for Failed step
    /// results.
    /// </summary>
    private string GetRandomError()
    {
        string[] errors =
        [
            "Connection timed out after 30s",
            "Authentication failed: invalid credentials",
            "File not found: /data/incoming/report.csv",
            "Database connection refused",
            "API returned HTTP 503 Service Unavailable",
            "SFTP host key verification failed",
            "Disk full: cannot write to /data/processed/"
        ];
        return errors[_rng.Next(errors.Length)];
    }
}
