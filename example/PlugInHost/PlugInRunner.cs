/*
 * Runs one plug-in job described by a JSON input against a throwaway in-memory SQLite database and
 * gathers what happened into a RunResult. Run builds the Context from the input, then loads
 * db/schema.sql and the input's sql statements, sets time zones and seeds cloud users. RunPlugIn
 * then picks one Run* method by the plug-in's runtime type. Each Run* method loads form metadata
 * and entities where it needs them, calls the plug-in's events in a fixed order and appends each
 * event's name to result.Events. Writes are wrapped in a transaction held on ctx.Transaction.
 * Lines written to standard error during the run are captured as PlatformCalls, and the input's
 * show queries are read after the plug-in so they see its writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Kingdee.BOS;
using Kingdee.BOS.App;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Core.Service;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.Core;
using Kingdee.BOS.App.Core.ScheduleService;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.StatusElement;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.SystemParameter.PlugIn;
using Kingdee.BOS.Core.SystemParameter.PlugIn.Args;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Core.Warn.PlugIn;
using Kingdee.BOS.Core.Warn.PlugIn.Args;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Microsoft.Data.Sqlite;

namespace PlugInHost
{
    /// <summary>
    /// Does the platform's part for one job: a fresh database with db/schema.sql and the input's sql, the plug-in that
    /// the input names, called as the platform calls its kind, then the input's show queries.
    /// </summary>
    public static class PlugInRunner
    {
        public static RunResult Run(string inputJson)
        {
            // This one RunResult is shared with every Run* method below, which add events,
            // messages, rows and validation errors to it.
            RunResult result = new RunResult();
            // Everything written to standard error until the finally block goes into
            // platformCalls; the real writer is kept in stderr so it can be put back even when the
            // run throws.
            TextWriter stderr = Console.Error;
            StringWriter platformCalls = new StringWriter();
            Console.SetError(platformCalls);
            try
            {
                // The parsed input and the connection live only for this run; the in-memory
                // database disappears with the connection, so every run starts from an empty
                // schema.
                using (JsonDocument input = JsonDocument.Parse(inputJson))
                using (SqliteConnection connection = new SqliteConnection("Data Source=:memory:"))
                {
                    connection.Open();
                    JsonElement root = input.RootElement;
                    Context ctx = CreateContext(connection, root);
                    // The schema must run before the input's own sql, which fills the tables it
                    // creates; each item of the optional sql array is one statement string.
                    DBUtils.Execute(ctx, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "db", "schema.sql")));
                    foreach (JsonElement sql in Items(root, "sql"))
                    {
                        DBUtils.Execute(ctx, sql.GetString());
                    }
                    // Time zones are set after the sql because SetTimeZones looks the zones up in
                    // rows the input may just have inserted.
                    SetTimeZones(ctx, root);
                    if (root.TryGetProperty("cloud", out JsonElement cloud))
                    {
                        Kingdee.BOS.VerificationHelper.CloudUserStore.Seed(ctx, cloud.GetRawText());
                    }
                    // Failures inside the plug-in are caught in RunPlugIn and recorded in the
                    // result, so the show queries below still run; an exception from the schema,
                    // the sql or a show query leaves Run instead.
                    RunPlugIn(ctx, root, result);
                    foreach (JsonElement sql in Items(root, "show"))
                    {
                        // Each show query's text is paired with the first table of its result, in
                        // the input's order, after the plug-in has made its changes.
                        result.Shows.Add(new KeyValuePair<string, System.Data.DataTable>(sql.GetString(), DBUtils.ExecuteDataSet(ctx, sql.GetString()).Tables[0]));
                    }
                }
            }
            finally
            {
                Console.SetError(stderr);
            }
            // Only reached when the try block finished; the captured text is split into one entry
            // per non-empty line, then also written to the restored stderr so it still reaches the
            // console.
            result.PlatformCalls.AddRange(platformCalls.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
            stderr.Write(platformCalls.ToString());
            return result;
        }

        private static void RunPlugIn(Context ctx, JsonElement root, RunResult result)
        {
            // The plugin property is required, as GetProperty throws without it. The name must be
            // a full type name in the assembly holding UserManage.Delete; with throwOnError true
            // an unknown name throws instead of giving null, and these throws happen before the
            // try below, so they leave Run.
            string typeName = root.GetProperty("plugin").GetString();
            Type type = typeof(Kingdee.BOS.App.ServicePlugIn.UserManage.Delete).Assembly.GetType(typeName, true);
            // Activator needs a public parameterless constructor on the named type.
            object plugIn = Activator.CreateInstance(type);
            JsonElement configuration = root.TryGetProperty("configuration", out JsonElement given) ? given : JsonDocument.Parse("{}").RootElement;
            // KDConfiguration.Current is replaced on every run, so an earlier input's value never
            // carries over; NetCtrlMonitorDeleteMinTime defaults to 0 and is cast from the long
            // that Number reads.
            KDConfiguration.Current = new KDConfiguration { NetCtrlMonitorDeleteMinTime = (int)Number(configuration, "NetCtrlMonitorDeleteMinTime", 0) };
            try
            {
                // The checks run in this order and the first match wins, so a class deriving from
                // one of the earlier bases and also implementing IScheduleService is run as the
                // earlier kind.
                if (plugIn is AbstractOperationServicePlugIn)
                {
                    RunOperation(ctx, (AbstractOperationServicePlugIn)plugIn, root, result);
                }
                else if (plugIn is SysReportBaseService)
                {
                    RunReport(ctx, (SysReportBaseService)plugIn, root, result);
                }
                else if (plugIn is AbstractSystemParameterServicePlugIn)
                {
                    RunSystemParameter(ctx, (AbstractSystemParameterServicePlugIn)plugIn, root, result);
                }
                else if (plugIn is AbstractWarnServicePlugIn)
                {
                    RunWarn(ctx, (AbstractWarnServicePlugIn)plugIn, root, result);
                }
                else if (plugIn is Kingdee.BOS.App.ServicePlugIn.Warn.WarnComputer)
                {
                    RunWarnCycle(ctx, (Kingdee.BOS.App.ServicePlugIn.Warn.WarnComputer)plugIn, root, result);
                }
                else if (plugIn is IScheduleService)
                {
                    RunSchedule(ctx, (IScheduleService)plugIn, root, result);
                }
                else if (plugIn is AbstractValidator)
                {
                    RunValidator(ctx, (AbstractValidator)plugIn, root, result);
                }
                else if (plugIn is AbstractAppBusinessService)
                {
                    RunAppBusinessService(ctx, (AbstractAppBusinessService)plugIn, root, result);
                }
                else if (plugIn is AbstractBillServicePlugIn)
                {
                    RunBillService(ctx, (AbstractBillServicePlugIn)plugIn, root, result);
                }
                else
                {
                    throw new ArgumentException("the host does not run this kind of plug-in: " + typeName);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the chosen runner, including a cancellation or a rethrow
                // after rollback, ends here as a failed result with a message such as
                // "OperationCanceledException: Save cancelled in BeginOperationTransaction"; that
                // runner's later events are not called.
                result.Result.IsSuccess = false;
                result.Result.Messages.Add(ex.GetType().Name + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Builds the Context on the open connection from the input's optional context object; each
        /// absent setting falls back to a default: the administrator's user id, org 1, multi-org
        /// on, the default LCID, an empty ISV name, the connection's data source as database id and
        /// no Weibo account.
        /// </summary>
        private static Context CreateContext(SqliteConnection connection, JsonElement root)
        {
            JsonElement settings;
            if (!root.TryGetProperty("context", out settings))
            {
                settings = JsonDocument.Parse("{}").RootElement;
            }
            Context ctx = new Context(connection);
            // Number reads ids with GetInt64, so a value that is not a whole JSON number throws
            // rather than being rounded.
            ctx.UserId = Number(settings, "userId", PermissionService.AdministratorId);
            ctx.CurrentOrganizationInfo.ID = Number(settings, "orgId", 1);
            // Only an explicit false turns multi-org off; a missing property means true.
            ctx.IsMultiOrg = !settings.TryGetProperty("isMultiOrg", out JsonElement multiOrg) || multiOrg.GetBoolean();
            ctx.UserLocale = System.Globalization.CultureInfo.GetCultureInfo((int)Number(settings, "lcid", LocaleValue.DefaultLCID));
            // CurrentIsvName is static on DCNewService, so it is set on every run, to an empty
            // string when no ISV is named, rather than keeping the previous run's value.
            DCNewService.CurrentIsvName = settings.TryGetProperty("isv", out JsonElement isv) ? isv.GetString() : "";
            ctx.DBId = settings.TryGetProperty("dbId", out JsonElement dbId) ? dbId.GetString() : new SqliteConnectionStringBuilder(connection.ConnectionString).DataSource;
            ctx.WeiboAuthInfo.Account = settings.TryGetProperty("weiboAccount", out JsonElement weiboAccount) ? weiboAccount.GetString() : null;
            return ctx;
        }

        /// <summary>the system's and the user's time zones, rows of T_BAS_TIMEZONE, where the input's context names them</summary>
        private static void SetTimeZones(Context ctx, JsonElement root)
        {
            // When the input names neither id the time service is not called and the context keeps
            // its zones.
            if (!root.TryGetProperty("context", out JsonElement settings) || !(settings.TryGetProperty("timeZoneId", out _) || settings.TryGetProperty("userTimeZoneId", out _)))
            {
                return;
            }
            List<KDTimeZone> zones = ServiceHelper.GetService<ITimeService>().GetTimeZones(ctx);
            // A zone stays as it was when no row has the requested Id; an id left out is looked up
            // as 0, so naming only userTimeZoneId leaves the system zone unchanged unless a zone
            // has Id 0.
            ctx.SystemTimeZone = zones.FirstOrDefault(z => z.Id == Number(settings, "timeZoneId", 0)) ?? ctx.SystemTimeZone;
            ctx.CurrentUserTimeZone = zones.FirstOrDefault(z => z.Id == Number(settings, "userTimeZoneId", 0)) ?? ctx.CurrentUserTimeZone;
        }

        /// <summary>
        /// OnPrepareOperationServiceOption (which may turn the transaction off), OnPreparePropertys, OnAddValidators, each
        /// validator on the entities (an entity with an error is dropped), BeforeExecuteOperationTransaction (which may cancel),
        /// then in one transaction BeginOperationTransaction (which may cancel), the operation itself (Save, after
        /// BeforeDoSaveExecute, and Delete write the form's tables), EndOperationTransaction; then AfterExecuteOperationTransaction.
        /// </summary>
        private static void RunOperation(Context ctx, AbstractOperationServicePlugIn plugIn, JsonElement root, RunResult result)
        {
            // Form metadata and entities load before any event, so a missing form or a malformed
            // entity fails the run before the plug-in sees anything.
            BusinessInfo info = LoadForm(ctx, root);
            string operation = root.GetProperty("operation").GetString();
            List<DynamicObject> entities = LoadEntities(ctx, root, info);
            // total keeps the count before validation, to tell an input with no entities from one
            // whose entities were all refused.
            int total = entities.Count;
            plugIn.Context = ctx;
            plugIn.BusinessInfo = info;
            // WriteOperateLog is true unless the input sets writeOperateLog to false; operationId
            // defaults to 0.
            plugIn.FormOperation = new FormOperation
            {
                Operation = operation,
                OperationId = Number(root, "operationId", 0),
                WriteOperateLog = !root.TryGetProperty("writeOperateLog", out JsonElement writeLog) || writeLog.GetBoolean()
            };
            // Only a string statusConvert becomes the status item; it is what routes an operation
            // other than Save and Delete to WriteStatus below.
            if (root.TryGetProperty("statusConvert", out JsonElement status) && status.ValueKind == JsonValueKind.String)
            {
                plugIn.FormOperation.Parmeter = new StatusConvertItem { ConvertStatusValue = status.GetString() };
            }
            plugIn.Option = Options(root);
            // The plug-in writes into the same OperateResult the run returns, and
            // InitializeOperationResult receives it before any other event.
            plugIn.OperationResult = result.Result;
            plugIn.InitializeOperationResult(result.Result);
            result.Events.Add("InitializeOperationResult");

            OnPrepareOperationServiceEventArgs serviceOption = new OnPrepareOperationServiceEventArgs();
            plugIn.OnPrepareOperationServiceOption(serviceOption);
            result.Events.Add("OnPrepareOperationServiceOption");
            plugIn.OnPreparePropertys(new PreparePropertysEventArgs());
            result.Events.Add("OnPreparePropertys");
            AddValidatorsEventArgs addValidators = new AddValidatorsEventArgs();
            // Each name is resolved in the assembly of AbstractValidator, created with its
            // parameterless constructor and added before OnAddValidators, so the plug-in sees them
            // and can change the list.
            foreach (JsonElement validatorName in Items(root, "validators"))
            {
                // the platform's own validators of the operation come first
                addValidators.Validators.Add((AbstractValidator)Activator.CreateInstance(typeof(AbstractValidator).Assembly.GetType(validatorName.GetString(), true)));
            }
            plugIn.OnAddValidators(addValidators);
            result.Events.Add("OnAddValidators");
            // Validators run in list order and each sees only what earlier validators left,
            // because Validate removes refused entities from this same list.
            foreach (AbstractValidator validator in addValidators.Validators)
            {
                Validate(ctx, info, validator, operation, entities, result);
            }
            // An input with no entities goes on through the events with an empty array; only an
            // input whose every entity was refused stops here, before
            // BeforeExecuteOperationTransaction.
            if (entities.Count == 0 && total > 0)
            {
                result.Result.IsSuccess = false;
                result.Result.Messages.Add(operation + ": no entity passed the validation");
                return;
            }

            DynamicObject[] dataEntities = entities.ToArray();
            // This event gets head-level extended entities built from the surviving list, while
            // later events get the plain array captured just above.
            BeforeExecuteOperationTransaction beforeExecute = new BeforeExecuteOperationTransaction(Extend(info, info.Entrys[0].Key, entities));
            plugIn.BeforeExecuteOperationTransaction(beforeExecute);
            result.Events.Add("BeforeExecuteOperationTransaction");
            if (beforeExecute.Cancel)
            {
                result.Result.IsSuccess = false;
                result.Result.Messages.Add(operation + " cancelled: " + beforeExecute.CancelMessage);
                return;
            }
            // The plug-in's choice in OnPrepareOperationServiceOption decides here: without
            // transaction support ctx.Transaction stays null, the null-conditional Commit and
            // Rollback below do nothing, and writes are not undone on failure.
            ctx.Transaction = serviceOption.SupportTransaction ? ctx.Connection.BeginTransaction() : null;
            try
            {
                BeginOperationTransactionArgs begin = new BeginOperationTransactionArgs(dataEntities);
                plugIn.BeginOperationTransaction(begin);
                result.Events.Add("BeginOperationTransaction");
                // Cancelling becomes an exception so the catch rolls back and RunPlugIn records
                // the failure; the operation itself never runs.
                if (begin.CancelOperation)
                {
                    throw new OperationCanceledException(operation + " cancelled in BeginOperationTransaction");
                }
                // Only Save and Delete write through the platform services; another operation
                // writes only when a status item was given, and with neither the step does nothing
                // yet is still logged as an event.
                if (operation == "Save")
                {
                    plugIn.BeforeDoSaveExecute(new BeforeDoSaveExecuteEventArgs(dataEntities));
                    result.Events.Add("BeforeDoSaveExecute");
                    ServiceHelper.GetService<ISaveService>().Save(ctx, info, dataEntities);
                }
                else if (operation == "Delete")
                {
                    // Delete is given just the primary keys, read from each entity's Id property.
                    ServiceHelper.GetService<IDeleteService>().Delete(ctx, info, dataEntities.Select(e => e["Id"]).ToArray());
                }
                else if (plugIn.FormOperation.Parmeter is StatusConvertItem statusConvert)
                {
                    WriteStatus(ctx, info, operation, statusConvert.ConvertStatusValue, dataEntities);
                }
                result.Events.Add(operation);
                plugIn.EndOperationTransaction(new EndOperationTransactionArgs(dataEntities));
                result.Events.Add("EndOperationTransaction");
                ctx.Transaction?.Commit();
                // OperateResult gets one success row per entity, keyed by its Id, only after the
                // commit.
                result.Result.OperateResult.AddRange(dataEntities.Select(e => new OperateResult { PKValue = e["Id"], SuccessStatus = true }));
            }
            catch
            {
                // Rollback happens before the rethrow so nothing the operation wrote stays; the
                // finally then clears ctx.Transaction so later queries, such as the show queries,
                // run outside it.
                ctx.Transaction?.Rollback();
                throw;
            }
            finally
            {
                ctx.Transaction = null;
            }
            // Runs only when the transaction part did not throw, and after ctx.Transaction is
            // cleared.
            plugIn.AfterExecuteOperationTransaction(new AfterExecuteOperationTransaction(dataEntities));
            result.Events.Add("AfterExecuteOperationTransaction");
            // Example: three entities in, one refused by a validator, gives "Save: 2 of 3 entities
            // done".
            result.Result.Messages.Add(string.Format("{0}: {1} of {2} entities done", operation, dataEntities.Length, total));
        }

        /// <summary>a status operation writes its value into the form's status field of each entity, where the head has that
        /// field: FForbidStatus for Forbid, UnForbid, Enable and Disable, else (Submit, Audit, UnAudit, ...) FDocumentStatus</summary>
        private static void WriteStatus(Context ctx, BusinessInfo info, string operation, string status, DynamicObject[] dataEntities)
        {
            // Only these four operation names pick the forbid status column; every other name
            // writes FDocumentStatus.
            string fieldKey = new[] { "Forbid", "UnForbid", "Enable", "Disable" }.Contains(operation) ? "FForbidStatus" : "FDocumentStatus";
            Kingdee.BOS.Core.Metadata.FieldElement.Field field = info.GetField(fieldKey);
            DynamicObjectType type = info.GetDynamicObjectType();
            // Nothing is written, not even in memory, when the form has no such field, when the
            // field sits on an entry entity rather than the head, or when the type maps to no
            // table.
            if (field == null || field.Entity != info.Entrys[0] || type.TableName == null)
            {
                return;
            }
            foreach (DynamicObject dataEntity in dataEntities)
            {
                // Each entity is changed in memory, then one UPDATE per entity is issued on its
                // primary key; table and column names come from metadata and the values go in as
                // parameters. Example: Audit with statusConvert B sets FDocumentStatus to B on
                // each surviving head.
                field.DynamicProperty.SetValue(dataEntity, status);
                DBUtils.Execute(ctx, string.Format("UPDATE {0} SET {1} = @status WHERE {2} = @pk", type.TableName, field.DynamicProperty.ColumnName, type.PrimaryKey.ColumnName),
                    new List<SqlParam> { new SqlParam("@status", System.Data.DbType.String, status), new SqlParam("@pk", System.Data.DbType.Object, dataEntity["Id"]) });
            }
        }

        /// <summary>runs a validator on the rows of its entity; an entity with an error is dropped</summary>
        private static void Validate(Context ctx, BusinessInfo info, AbstractValidator validator, string operation, List<DynamicObject> entities, RunResult result)
        {
            // OperationNumber carries the operation's name, and the context collects the
            // validator's errors keyed by the entity they name.
            ValidateContext validateContext = new ValidateContext(info) { OperationNumber = operation };
            // A snapshot taken before any removal, so DataEntityIndex values, which count heads as
            // Extend numbered them, still point at the right head after earlier errors shrink the
            // list.
            DynamicObject[] validated = entities.ToArray();
            validator.Context = ctx;
            // The validator sees rows of its own EntityKey: heads for the head entity, entry rows
            // for an entry entity; Extend throws when the form has no entity with that key.
            validator.Validate(Extend(info, validator.EntityKey, entities), validateContext, ctx);
            result.Events.Add(validator.GetType().Name + ".Validate");
            foreach (KeyValuePair<DynamicObject, ValidationErrorInfo> error in validateContext.Errors)
            {
                result.Result.ValidationErrors.Add(error.Value);
                // an error given with no single entity refuses the entity at its DataEntityIndex
                DynamicObject refused = error.Key ?? validated[error.Value.DataEntityIndex];
                // An entity goes when it is the refused object or when one of its entry rows is,
                // so an error on an entry row removes its whole head. Example: heads A, B, C and a
                // keyless error at index 1 remove B; a second error at index 2 still finds C
                // through the snapshot.
                entities.RemoveAll(e => e == refused || info.Entrys.Skip(1).Any(entry => Rows(e, entry).Contains(refused)));
            }
        }

        /// <summary>a validator that a form's metadata names: the metadata's settings from the input's properties, then the
        /// validator on the head rows of the entities</summary>
        private static void RunValidator(Context ctx, AbstractValidator validator, JsonElement root, RunResult result)
        {
            // Form and entities come first; then each input property is set by reflection on the
            // validator's public property of exactly that name, and a name with no such property
            // fails the run.
            BusinessInfo info = LoadForm(ctx, root);
            List<DynamicObject> entities = LoadEntities(ctx, root, info);
            foreach (JsonProperty property in root.TryGetProperty("properties", out JsonElement properties) ? properties.EnumerateObject() : Enumerable.Empty<JsonProperty>())
            {
                validator.GetType().GetProperty(property.Name).SetValue(validator, ToValue(property.Value));
            }
            // EntityKey is forced to the head entity after the properties are set, so an EntityKey
            // in the input's properties is overwritten.
            validator.EntityKey = info.Entrys[0].Key;
            int total = entities.Count;
            Validate(ctx, info, validator, root.GetProperty("operation").GetString(), entities, result);
            // Example: four entities with one refused gives "3 of 4 entities passed"; the errors
            // themselves are in result.Result.ValidationErrors.
            result.Result.Messages.Add(string.Format("{0} of {1} entities passed", entities.Count, total));
        }

        /// <summary>the rows as a validator of the entity sees them: the heads with their bill numbers, or each head's entry rows</summary>
        private static ExtendedDataEntity[] Extend(BusinessInfo info, string entityKey, List<DynamicObject> entities)
        {
            // The entity key is matched without regard to case.
            Kingdee.BOS.Core.Metadata.EntityElement.Entity entity = info.Entrys.FirstOrDefault(e => string.Equals(e.Key, entityKey, StringComparison.OrdinalIgnoreCase));
            if (entity == null)
            {
                throw new NotSupportedException("the form has no entity " + entityKey);
            }
            Kingdee.BOS.Core.Metadata.FieldElement.Field billNoField = info.GetBillNoField();
            // Each ExtendedDataEntity carries the head's index i and the row's index j within it,
            // plus the head's bill number when the form has a bill number field. Example: heads
            // with three and zero entry rows give (0,0), (0,1), (0,2) for an entry key, and (0,0),
            // (1,0) for the head key.
            return entities.SelectMany((head, i) => (entity == info.Entrys[0] ? new[] { head } : Rows(head, entity)).Select((row, j) => new ExtendedDataEntity(row, i, j)
            {
                BillNo = billNoField == null ? null : Convert.ToString(billNoField.DynamicProperty.GetValue(head))
            })).ToArray();
        }

        /// <summary>a head's rows of an entry entity</summary>
        private static DynamicObject[] Rows(DynamicObject head, Kingdee.BOS.Core.Metadata.EntityElement.Entity entry)
        {
            // The collection property is found by matching its item type to the entry's type, not
            // by name; the first match is used.
            DynamicProperty property = head.DynamicObjectType.Properties.FirstOrDefault(p => p.CollectionItemType == entry.DynamicObjectType);
            DynamicObjectCollection rows = property == null ? null : head[property.Name] as DynamicObjectCollection;
            // No such property, or a value that is not a collection, gives an empty array rather
            // than null, so callers enumerate without checks.
            return rows == null ? new DynamicObject[0] : rows.ToArray();
        }

        /// <summary>Initialize, GetReportHeaders, BuilderReportSqlAndTempTable with a fresh table, then that table's rows</summary>
        private static void RunReport(Context ctx, SysReportBaseService report, JsonElement root, RunResult result)
        {
            // The filter property is required; every part inside it is optional, defaulting to
            // empty strings, an empty CustomFilter object, an empty parameter dictionary and
            // IsRefresh false.
            JsonElement filterElement = root.GetProperty("filter");
            FilterParameter filterParameter = new FilterParameter
            {
                FilterString = filterElement.TryGetProperty("filterString", out JsonElement filterString) ? filterString.GetString() : "",
                SortString = filterElement.TryGetProperty("sortString", out JsonElement sortString) ? sortString.GetString() : "",
                CustomFilter = filterElement.TryGetProperty("customFilter", out JsonElement customFilter)
                    ? ToDynamicObject(customFilter, null) : new DynamicObject(new DynamicObjectType("CustomFilter"))
            };
            Dictionary<string, object> customParams = filterElement.TryGetProperty("customParams", out JsonElement customParamsElement)
                ? (Dictionary<string, object>)ToValue(customParamsElement) : new Dictionary<string, object>();
            // FormId comes from the optional form property; the report service gets no form
            // metadata.
            IRptParams filter = new RptParams(customParams, filterParameter)
            {
                IsRefresh = filterElement.TryGetProperty("isRefresh", out JsonElement isRefresh) && isRefresh.GetBoolean(),
                FormId = root.TryGetProperty("form", out JsonElement form) ? form.GetString() : null
            };

            report.Context = ctx;
            // The events run in this fixed order, and the headers are read before any data table
            // exists.
            report.Initialize();
            result.Events.Add("Initialize");
            result.ReportHeader = report.GetReportHeaders(filter);
            result.Events.Add("GetReportHeaders");
            // A table name unique to this call: TMP and the first 20 of the Guid's 32 hex digits
            // in upper case, 23 characters in all.
            string tableName = "TMP" + Guid.NewGuid().ToString("N").Substring(0, 20).ToUpperInvariant();
            report.BuilderReportSqlAndTempTable(filter, tableName);
            result.Events.Add("BuilderReportSqlAndTempTable");
            // ReadReportData is not logged as an event; its rows are returned as ReportRows.
            result.ReportRows = report.ReadReportData(tableName, filter);
            // a report may have made a view of its rows
            string kind = Convert.ToString(DBUtils.ExecuteDataSet(ctx, "SELECT type FROM sqlite_master WHERE name = '" + tableName + "'").Tables[0].Rows[0][0]);
            DBUtils.Execute(ctx, "DROP " + kind.ToUpperInvariant() + " " + tableName);
        }

        /// <summary>Run, as the scheduler calls it, with the schedule of the input's scheduleId (T_BAS_SCHEDULEINFO)</summary>
        private static void RunSchedule(Context ctx, IScheduleService service, JsonElement root, RunResult result)
        {
            // scheduleId is required and read as a string; ScheduleReader looks the schedule up by
            // type id.
            string scheduleId = root.GetProperty("scheduleId").GetString();
            Schedule schedule = new ScheduleReader().GetScheduleByTypeId(ctx, scheduleId);
            if (schedule == null)
            {
                throw new ArgumentException("no schedule " + scheduleId + " in T_BAS_SCHEDULEINFO");
            }
            // The service gets the same context as the rest of the run; exceptions it throws are
            // recorded by RunPlugIn.
            service.Run(ctx, schedule);
            result.Events.Add("Run");
        }

        /// <summary>BeforeVerify, Verify, BeforeSave, the save of the parameters, then AfterSave or SaveBillFailed</summary>
        private static void RunSystemParameter(Context ctx, AbstractSystemParameterServicePlugIn plugIn, JsonElement root, RunResult result)
        {
            // The events before the save take fresh, empty argument objects, and this method does
            // not set the plug-in's Context.
            BusinessInfo info = LoadForm(ctx, root);
            DynamicObject[] entities = LoadEntities(ctx, root, info).ToArray();
            plugIn.BeforeVerify(new BeforeVerifyEventArgs());
            result.Events.Add("BeforeVerify");
            plugIn.Verify(new VerifyEventArgs());
            result.Events.Add("Verify");
            plugIn.BeforeSave(new BeforeSaveEventArgs());
            result.Events.Add("BeforeSave");
            // The save runs in its own transaction; unlike InTransaction, a failure here is
            // handled rather than rethrown.
            ctx.Transaction = ctx.Connection.BeginTransaction();
            try
            {
                ServiceHelper.GetService<ISaveService>().Save(ctx, info, entities);
                ctx.Transaction.Commit();
            }
            catch (Exception ex)
            {
                // Rollback, then a failed result with the save's message and the SaveBillFailed
                // event; the return skips AfterSave, and the finally still clears ctx.Transaction.
                ctx.Transaction.Rollback();
                result.Result.IsSuccess = false;
                result.Result.Messages.Add("save failed: " + ex.Message);
                plugIn.SaveBillFailed(new SaveBillFailedEventArgs());
                result.Events.Add("SaveBillFailed");
                return;
            }
            finally
            {
                ctx.Transaction = null;
            }
            plugIn.AfterSave(new AfterSaveEventArgs());
            result.Events.Add("AfterSave");
        }

        /// <summary>as the warn service does: the rows that the warn condition (the input's warnSql) finds, parsed by the plug-in</summary>
        private static void RunWarn(Context ctx, AbstractWarnServicePlugIn plugIn, JsonElement root, RunResult result)
        {
            plugIn.Context = ctx;
            // warnSql is required; only the first table of its result goes to the plug-in, and
            // whatever the plug-in leaves in WarnData becomes the result's rows.
            ExcuteWarnParseEventArgs e = new ExcuteWarnParseEventArgs(DBUtils.ExecuteDataSet(ctx, root.GetProperty("warnSql").GetString()).Tables[0]);
            plugIn.ExcuteWarnParse(e);
            result.Events.Add("ExcuteWarnParse");
            result.ReportRows = e.WarnData;
        }

        /// <summary>the next execution time of the input's warn cycle</summary>
        private static void RunWarnCycle(Context ctx, Kingdee.BOS.App.ServicePlugIn.Warn.WarnComputer computer, JsonElement root, RunResult result)
        {
            computer.Context = ctx;
            // The cycle object gets a type built from its own property names.
            computer.CycleObj = ToDynamicObject(root.GetProperty("cycle"), null);
            DateTime executeTime = computer.ExcuteCycleExecuteTime();
            result.Events.Add("ExcuteCycleExecuteTime");
            // The computed time appears only in this message, in a year-month-day, 24-hour
            // pattern.
            result.Result.Messages.Add("next execution: " + executeTime.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        /// <summary>DoActionBeforeTransaction, then in one transaction DoAction and DoActionBatch, then DoActionAfterTransaction;
        /// the input's option values and the service's settings (isEnabled, isForbidden, importDisabled, isConvertForbidden)</summary>
        private static void RunAppBusinessService(Context ctx, AbstractAppBusinessService service, JsonElement root, RunResult result)
        {
            BusinessInfo info = LoadForm(ctx, root);
            DynamicObject[] entities = LoadEntities(ctx, root, info).ToArray();
            // Each setting is optional: IsEnabled defaults to true, the three others to false.
            JsonElement settings = root.TryGetProperty("service", out JsonElement serviceElement) ? serviceElement : JsonDocument.Parse("{}").RootElement;
            service.Context = ctx;
            service.BusinessInfo = info;
            service.Option = Options(root);
            service.OperationResult = result.Result;
            service.FormBusinessService = new FormBusinessService
            {
                IsEnabled = !settings.TryGetProperty("isEnabled", out JsonElement isEnabled) || isEnabled.GetBoolean(),
                IsForbidden = settings.TryGetProperty("isForbidden", out JsonElement isForbidden) && isForbidden.GetBoolean(),
                ImportDisabled = settings.TryGetProperty("importDisabled", out JsonElement importDisabled) && importDisabled.GetBoolean(),
                IsConvertForbidden = settings.TryGetProperty("isConvertForbidden", out JsonElement isConvertForbidden) && isConvertForbidden.GetBoolean()
            };
            // The entities reach only the before- and after-transaction events; DoAction and
            // DoActionBatch get new empty argument objects.
            service.DoActionBeforeTransaction(new AppServiceNoTransArgs(entities));
            result.Events.Add("DoActionBeforeTransaction");
            // A throw inside rolls both calls back and skips DoActionAfterTransaction, as the
            // exception goes on to RunPlugIn.
            InTransaction(ctx, () =>
            {
                service.DoAction(new AppBusinessServiceArgs());
                result.Events.Add("DoAction");
                service.DoActionBatch(new AppBusinessServiceArgs());
                result.Events.Add("DoActionBatch");
            });
            service.DoActionAfterTransaction(new AppServiceNoTransArgs(entities));
            result.Events.Add("DoActionAfterTransaction");
        }

        /// <summary>the operation's options: the input's option values; an object of booleans (e.g. FirstSaveFlag) as a
        /// Dictionary&lt;string, bool&gt;</summary>
        private static OperateOption Options(JsonElement root)
        {
            // Each property of the optional option object becomes one variable of the same name.
            OperateOption options = OperateOption.Create();
            foreach (JsonProperty option in root.TryGetProperty("option", out JsonElement values) ? values.EnumerateObject() : Enumerable.Empty<JsonProperty>())
            {
                // An object whose values are all JSON booleans becomes a Dictionary<string, bool>;
                // any other value goes through ToValue. All is true on no items, so an empty
                // object gives an empty dictionary. Example: {"F1": true, "F2": false} gives two
                // flags, {"F1": true, "n": 1} goes through ToValue.
                bool flags = option.Value.ValueKind == JsonValueKind.Object && option.Value.EnumerateObject().All(p => p.Value.ValueKind == JsonValueKind.True || p.Value.ValueKind == JsonValueKind.False);
                options.SetVariableValue(option.Name, flags ? option.Value.EnumerateObject().ToDictionary(p => p.Name, p => p.Value.GetBoolean()) : ToValue(option.Value));
            }
            return options;
        }

        /// <summary>the bill's data, BeforeSave, then the save of the bill through the form description</summary>
        private static void RunBillService(Context ctx, AbstractBillServicePlugIn plugIn, JsonElement root, RunResult result)
        {
            // The plug-in's DynamicObjects is set from the input before any event.
            BusinessInfo info = LoadForm(ctx, root);
            plugIn.Context = ctx;
            plugIn.BusinessInfo = info;
            plugIn.DynamicObjects = LoadEntities(ctx, root, info).ToArray();
            // BeforeSave runs inside the transaction, so a throw there or in the save rolls back
            // both; the save reads DynamicObjects after BeforeSave, so whatever the plug-in puts
            // there is what is saved.
            InTransaction(ctx, () =>
            {
                plugIn.BeforeSave(new Kingdee.BOS.Core.Bill.PlugIn.Args.BeforeSaveEventArgs());
                result.Events.Add("BeforeSave");
                ServiceHelper.GetService<ISaveService>().Save(ctx, info, plugIn.DynamicObjects);
                result.Events.Add("Save");
            });
        }

        /// <summary>runs the calls in one transaction: committed where they end, rolled back where one throws</summary>
        private static void InTransaction(Context ctx, Action calls)
        {
            // The transaction is held on ctx.Transaction while calls run and cleared in the
            // finally whatever the outcome.
            ctx.Transaction = ctx.Connection.BeginTransaction();
            try
            {
                calls();
                ctx.Transaction.Commit();
            }
            catch
            {
                // The exception is rethrown after rollback, so the caller decides how the failure
                // is recorded.
                ctx.Transaction.Rollback();
                throw;
            }
            finally
            {
                ctx.Transaction = null;
            }
        }

        /// <summary>
        /// The form property is required; a null from the metadata service becomes a
        /// KeyNotFoundException naming the form id.
        /// </summary>
        private static BusinessInfo LoadForm(Context ctx, JsonElement root)
        {
            string formId = root.GetProperty("form").GetString();
            FormMetadata metadata = ServiceHelper.GetService<IMetaDataService>().Load(ctx, formId);
            return (metadata ?? throw new KeyNotFoundException("no form description for " + formId)).BusinessInfo;
        }

        /// <summary>the input's entities, or the rows that its ids name in the form's tables</summary>
        private static List<DynamicObject> LoadEntities(Context ctx, JsonElement root, BusinessInfo info)
        {
            // Every entity is built on the form's own data object type, so property names follow
            // the form's metadata.
            DynamicObjectType type = info.GetDynamicObjectType();
            // ids wins over entities: when both are given, only the ids are loaded, each converted
            // with ToValue, through the view service.
            if (root.TryGetProperty("ids", out JsonElement ids))
            {
                object[] pkArray = ids.EnumerateArray().Select(ToValue).ToArray();
                return ServiceHelper.GetService<IViewService>().Load(ctx, pkArray, type).ToList();
            }
            // Without ids, each item of the optional entities array becomes a data entity; a
            // missing array gives an empty list.
            List<DynamicObject> entities = Items(root, "entities").Select(e => ToDynamicObject(e, type)).ToList();
            // Only entities of a table-backed type with a non-null Id are checked, and
            // FromDatabase is set true exactly when a row with that primary key exists, so an Id
            // not yet in the table counts as new.
            foreach (DynamicObject entity in entities.Where(e => type.TableName != null && e["Id"] != null))
            {
                // the client edited a row that stands in the table
                entity.DataEntityState.FromDatabase = DBUtils.ExecuteDataSet(ctx, string.Format("SELECT 1 FROM {0} WHERE {1} = @pk", type.TableName, type.PrimaryKey.ColumnName),
                    new List<SqlParam> { new SqlParam("@pk", System.Data.DbType.Object, entity["Id"]) }).Tables[0].Rows.Count > 0;
            }
            return entities;
        }

        /// <summary>a JSON object as a data entity: an array is an entry collection, an object a referenced base data object
        /// (whose properties are those it names, in their order), an object keyed by LCIDs a multilingual text, a date a DateTime</summary>
        private static DynamicObject ToDynamicObject(JsonElement element, DynamicObjectType type)
        {
            // With no form type, the element's own property names make the type, so nested and
            // base data objects take whatever names they carry.
            DynamicObject dataEntity = new DynamicObject(type ?? JsonType(element));
            foreach (JsonProperty property in element.EnumerateObject())
            {
                // An array becomes a collection owned by this entity; its item type comes from a
                // declared collection property whose name matches without regard to case, and
                // otherwise is null, so each row builds its own type.
                if (property.Value.ValueKind == JsonValueKind.Array)
                {
                    DynamicProperty declared = type == null ? null : type.Properties.FirstOrDefault(p => string.Equals(p.Name, property.Name, StringComparison.OrdinalIgnoreCase));
                    DynamicObjectType itemType = declared != null && declared.CollectionItemType != null ? declared.CollectionItemType : null;
                    DynamicObjectCollection rows = new DynamicObjectCollection(itemType, dataEntity);
                    foreach (JsonElement row in property.Value.EnumerateArray())
                    {
                        rows.Add(ToDynamicObject(row, itemType));
                    }
                    dataEntity[property.Name] = rows;
                }
                else
                {
                    // Objects are told apart by their names: a non-empty object whose every name
                    // parses as an int, such as {"1033": "Red"}, is multilingual text; any other
                    // object, an empty one included, becomes a nested data entity. Scalars go
                    // through ToFieldValue.
                    dataEntity[property.Name] = property.Value.ValueKind != JsonValueKind.Object ? ToFieldValue(property.Value)
                        : property.Value.EnumerateObject().Any() && property.Value.EnumerateObject().All(p => int.TryParse(p.Name, out int _)) ? ToLocaleValue(property.Value)
                        : ToDynamicObject(property.Value, null);
                }
            }
            return dataEntity;
        }

        /// <summary>a field's value: a string written as a date (yyyy-MM-dd, with a time after a T) is a DateTime</summary>
        private static object ToFieldValue(JsonElement element)
        {
            DateTime date;
            // Only the two exact patterns become dates; a string with fractional seconds, an
            // offset or a Z stays a string through ToValue. Parsing uses the invariant culture and
            // DateTimeStyles.None, so the Kind is Unspecified.
            return element.ValueKind == JsonValueKind.String && DateTime.TryParseExact(element.GetString(), new[] { "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss" },
                System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out date) ? date : ToValue(element);
        }

        /// <summary>
        /// The first LCID name creates the LocaleValue and each later one sets its text by index;
        /// the caller's TryParse check keeps int.Parse from throwing, and its non-empty check keeps
        /// the result from being null.
        /// </summary>
        private static LocaleValue ToLocaleValue(JsonElement element)
        {
            LocaleValue text = null;
            foreach (JsonProperty property in element.EnumerateObject())
            {
                int lcid = int.Parse(property.Name);
                if (text == null)
                {
                    text = new LocaleValue(property.Value.GetString(), lcid);
                }
                else
                {
                    text[lcid] = property.Value.GetString();
                }
            }
            return text;
        }

        /// <summary>the type of a JSON object that no form describes (base data, a report's filter): a property for each of its names</summary>
        private static DynamicObjectType JsonType(JsonElement element)
        {
            // Names are registered in element order; values are not looked at, so the type says
            // nothing about them.
            DynamicObjectType type = new DynamicObjectType("BaseData");
            foreach (JsonProperty property in element.EnumerateObject())
            {
                type.RegisterProperty(property.Name);
            }
            return type;
        }

        /// <summary>a JSON value as the platform passes parameters: whole numbers as long, objects as dictionaries (JSONObject), arrays as object[]</summary>
        private static object ToValue(JsonElement element)
        {
            // Ids, option values, custom report parameters and validator properties all pass
            // through this one conversion, so they share its rules.
            return Kingdee.BOS.JSON.KDObjectConverter.ToValue(element);
        }

        private static IEnumerable<JsonElement> Items(JsonElement root, string name)
        {
            // An absent property yields nothing; a present one must be a JSON array, as
            // EnumerateArray throws on any other kind.
            return root.TryGetProperty(name, out JsonElement items) ? items.EnumerateArray() : Enumerable.Empty<JsonElement>();
        }

        private static long Number(JsonElement settings, string name, long defaultValue)
        {
            // Absent gives defaultValue; a present value must be a JSON number that fits a whole
            // long, as GetInt64 throws otherwise, for 1.5 or "7" alike.
            return settings.TryGetProperty(name, out JsonElement value) ? value.GetInt64() : defaultValue;
        }
    }
}
