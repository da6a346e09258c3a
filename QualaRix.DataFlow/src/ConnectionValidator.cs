/*
 * Checks a data flow definition for connector combinations that cannot work together and returns
 * findings tagged Error, Warning or Info, each with a code and message. A first pass walks each
 * connection, resolves its two steps and ports, and applies independent rules to the two port
 * configs, so one connection can yield several findings. Two later passes over Filter steps check
 * their position in the flow and any connector configs left on them. The flow itself is not
 * changed.
 */
namespace QualaRix.DataFlow
{
    using System.Collections.Generic;
    using System.Linq;

    public static class ConnectionValidator
    {
        /// <summary>
        /// Expects flow.Connections and flow.Steps to be non-null; an empty flow returns an empty
        /// list. Findings come out in pass order: all connection findings in connection order, then
        /// Filter position findings, then Filter config findings.
        /// </summary>
        public static List<ConnectionValidation> Validate(DataFlowDefinition flow)
        {
            var results = new List<ConnectionValidation>();

            foreach (var conn in flow.Connections)
            {
                var sourceStep = flow.Steps.FirstOrDefault(s => s.Id == conn.SourceStepId);
                var targetStep = flow.Steps.FirstOrDefault(s => s.Id == conn.TargetStepId);
                // A connection naming a step that does not exist is skipped with no finding; when
                // several steps share an Id, FirstOrDefault takes the first.
                if (sourceStep == null || targetStep == null) continue;

                var sourcePort = sourceStep.Ports.FirstOrDefault(p => p.Id == conn.SourcePortId);
                var targetPort = targetStep.Ports.FirstOrDefault(p => p.Id == conn.TargetPortId);

                // A missing port or a port without config leaves null here, and every rule below
                // then treats that side as matching no connector type.
                var sourceConn = sourcePort?.Config;
                // A File source with a null target config passes, because the File rule fires only
                // on a non-File target config. A Database source outside TableWrite or
                // ExecuteCommand is flagged whatever the target is, so a Query-mode source feeding
                // a Query-mode target still gets DB_OUT_MUST_WRITE.
                var targetConn = targetPort?.Config;

                // File output → File input only
                if (sourceConn is FileConnectorConfig && !(targetConn is FileConnectorConfig) && targetConn != null)
                    results.Add(new ConnectionValidation(conn.Id, ValidationSeverity.Error, "FILE_REQUIRES_FILE",
                        "File output requires a File connector on the receiving step's IN port."));

                // DB output → must be TableWrite or ExecuteCommand
                if (sourceConn is DatabaseConnectorConfig db && db.OperationMode is not
                    (DatabaseOperationMode.TableWrite or DatabaseOperationMode.ExecuteCommand))
                    results.Add(new ConnectionValidation(conn.Id, ValidationSeverity.Error, "DB_OUT_MUST_WRITE",
                        "Database OUT port must be configured for write operations."));

                // DB read → must target a DB read
                if (sourceConn is DatabaseConnectorConfig && targetConn is DatabaseConnectorConfig tdb && tdb.OperationMode is not
                    (DatabaseOperationMode.Query or DatabaseOperationMode.TableRead))
                    results.Add(new ConnectionValidation(conn.Id, ValidationSeverity.Error, "DB_IN_MUST_READ",
                        "When connected to a Database output, the IN port must be a Database read (Query or TableRead)."));

                // Different connection strings → warning about server location
                if (sourceConn is DatabaseConnectorConfig sdb1 && targetConn is DatabaseConnectorConfig tdb2 &&
                    !string.IsNullOrEmpty(sdb1.ConnectionString) && !string.IsNullOrEmpty(tdb2.ConnectionString) &&
                    sdb1.ConnectionString != "***" && tdb2.ConnectionString != "***" &&
                    sdb1.ConnectionString != tdb2.ConnectionString)
                    results.Add(new ConnectionValidation(conn.Id, ValidationSeverity.Warning, "DB_SERVER_MISMATCH",
                        "Source and target databases appear to be on different servers."));

                // Email out → terminal
                if (sourceConn is EmailConnectorConfig edb && !string.IsNullOrEmpty(edb.SmtpHost))
                {
                    // The finding is raised unless the target is an email connector on the same
                    // host whose Username equals SmtpUsername, or Username when SmtpUsername is
                    // null; a source with SmtpHost "smtp.a" feeding an IN port with Host "imap.a"
                    // still fails, since the hosts must be identical strings.
                    if (targetConn is not EmailConnectorConfig edbIn ||
                        edbIn.Host != edb.SmtpHost || edbIn.Username != (edb.SmtpUsername ?? edb.Username))
                        results.Add(new ConnectionValidation(conn.Id, ValidationSeverity.Error, "EMAIL_OUT_TERMINAL",
                            "Email output is terminal — data leaves the system. Connect to the same email account to trace sent messages."));
                }

                // API real-time → info
                if (targetConn is ApiConnectorConfig)
                    results.Add(new ConnectionValidation(conn.Id, ValidationSeverity.Info, "API_INFO",
                        "Consider using Webhook or Kafka for better real-time data ingestion."));

                // Webhook is read-only — can't be output
                if (sourceConn is WebhookConnectorConfig)
                    results.Add(new ConnectionValidation(conn.Id, ValidationSeverity.Error, "WEBHOOK_READ_ONLY",
                        "Webhook is read-only (receives inbound data). Use it on IN ports only."));

                // Kafka is read-only — can't be output
                if (sourceConn is KafkaConnectorConfig)
                    results.Add(new ConnectionValidation(conn.Id, ValidationSeverity.Error, "KAFKA_READ_ONLY",
                        "Kafka consumer is read-only. Use it on IN ports only."));
            }

            // Filter position rules
            foreach (var step in flow.Steps)
            {
                if (step.StepType != ConnectorType.Filter) continue;

                // A connection counts as input or output here even when its other end names a step
                // that does not exist.
                var hasInput = flow.Connections.Any(c => c.TargetStepId == step.Id);
                var hasOutput = flow.Connections.Any(c => c.SourceStepId == step.Id);

                // Only a Filter with both an incoming and an outgoing connection passes; a Filter
                // missing either or both gets exactly one finding.
                if (hasInput && hasOutput)
                    continue;

                var sourceConnection = flow.Connections.FirstOrDefault(c => c.SourceStepId == step.Id || c.TargetStepId == step.Id);
                // The finding is keyed to the first connection touching the Filter, or to the
                // step's own Id when none does, as for an isolated Filter.
                var connId = sourceConnection?.Id ?? step.Id;
                results.Add(new ConnectionValidation(connId, ValidationSeverity.Error, "FILTER_POSITION",
                    $"Filter \"{step.Name}\" cannot be the first or last step — it inherits data type from adjacent steps."));
            }

            // Note if a connector config is set on a Filter step — they will be cleared automatically
            foreach (var step in flow.Steps)
            {
                if (step.StepType != ConnectorType.Filter) continue;
                // Null configs and FilterConnectorConfig are allowed; any other connector type on
                // any port raises one Info finding per step, not one per port.
                var hasIncorrectConfig = step.Ports.Any(p => p.Config != null && p.Config is not FilterConnectorConfig);
                if (hasIncorrectConfig)
                {
                    // Uses the same key fallback as the position rule: the first connection
                    // touching the step, else the step Id.
                    var connId = flow.Connections.FirstOrDefault(c => c.SourceStepId == step.Id || c.TargetStepId == step.Id)?.Id ?? step.Id;
                    results.Add(new ConnectionValidation(connId, ValidationSeverity.Info, "FILTER_NO_CONFIG",
                        $"Filter \"{step.Name}\" should not have connector configurations — they will be cleared automatically."));
                }
            }

            return results;
        }
    }
}
