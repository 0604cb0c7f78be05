/*
 * Runs service plug-ins of the Kingdee.BOS.App.ServicePlugIn namespace through Job.Run and checks
 * what each leaves behind. Each fact passes Job.Run an anonymous description: the plug-in's full
 * type name, the form, the operation, and either keys (ids) or entities, plus SQL that seeds the
 * tables and show queries that are read back through Show(i) after the run. Asserts check
 * remaining rows, validation errors and their levels, result messages, and PlatformCalls, the
 * recorded text of each platform call the plug-in made. Helpers such as Assistant,
 * DeleteAttachments, Needs and TimeZones hold the seed data shared by a group of facts.
 */
using System.Linq;
using Kingdee.BOS.Core.Validation;
using Xunit;

namespace ServicePlugIn.Tests
{
    public class BasedataSettingsJobTests
    {
        /// <summary>
        /// Full plug-in type names are this prefix plus folder and class; for example, Ns +
        /// "Assistant.Save" gives Kingdee.BOS.App.ServicePlugIn.Assistant.Save.
        /// </summary>
        private const string Ns = "Kingdee.BOS.App.ServicePlugIn.";

        /// <summary>
        /// Two categories, 10 and 20, each holding numbers 01 and 02. Only entry 2 (blue) has
        /// forbid status B, which the save fact shows is treated as forbidden: it draws a warning
        /// rather than an error.
        /// </summary>
        private const string AssistantRows = "INSERT INTO T_BAS_ASSISTANTDATAENTRY (FENTRYID, FID, FNUMBER, FDATAVALUE, FFORBIDSTATUS) VALUES "
            + "(1, 10, '01', 'red', 'A'), (2, 10, '02', 'blue', 'B'), (3, 20, '01', 'large', 'A'), (4, 20, '02', 'small', 'A')";

        /// <summary>
        /// FNEEDTYPE 2 is the entry id of blue (number 02), so this need refers to entry 2; the
        /// delete and unaudit facts expect exactly that value to be refused.
        /// </summary>
        private const string NeedOfBlue = "INSERT INTO T_BAS_ENTERPRISENEEDS (FID, FTITLE, FTREATMENT, FNEEDTYPE) VALUES ('N1', 'cloth', '1', 2)";

        private const string AssistantShow = "SELECT FENTRYID FROM T_BAS_ASSISTANTDATAENTRY";

        /// <summary>
        /// Id 0 marks a new value. FId is the category as a reference whose Name is "C" plus the
        /// id, which is the text the duplicate-number message quotes (category 20 appears as
        /// "C20").
        /// </summary>
        private static object Value(long id, long category, string number, string name)
        {
            return new { Id = id, FId = new { Id = category, Name = "C" + category }, FId_Id = category, Number = number, DataValue = name, ForbidStatus = "A" };
        }

        /// <summary>
        /// Runs an Assistant plug-in over existing entry ids, seeding both the values and the
        /// referring need; show 0 lists the entry ids left.
        /// </summary>
        private static PlugInHost.RunResult Assistant(string plugin, string operation, object ids)
        {
            return Job.Run(new { plugin = Ns + "Assistant." + plugin, form = "BOS_ASSISTANTDATA_DETAIL", operation, ids, sql = new[] { AssistantRows, NeedOfBlue }, show = new[] { AssistantShow } });
        }

        [Fact]
        public void AssistantSaveWritesNewValuesAndClearsTheCachesOfTheirCategories()
        {
            // Two new values, one per category, must be written as rows above the seeded ids 1 to
            // 4.
            var result = Job.Run(new
            {
                plugin = Ns + "Assistant.Save", form = "BOS_ASSISTANTDATA_DETAIL", operation = "Save", sql = new[] { AssistantRows },
                entities = new[] { Value(0, 10, "03", "green"), Value(0, 20, "03", "medium") },
                show = new[] { "SELECT FNUMBER, FDATAVALUE FROM T_BAS_ASSISTANTDATAENTRY WHERE FENTRYID > 4 ORDER BY FENTRYID" }
            });

            Assert.True(result.IsSuccess, result.Text);
            Assert.Equal(new[] { "green", "medium" }, Job.Column(result.Show(0), "FDATAVALUE"));
            // A single cache-clear call covers both categories, with their ids joined as "10,20".
            Assert.Contains("BusinessDataService.ClearCache type=FBillHead table=T_BAS_ASSISTANTDATAENTRY ids=10,20", result.PlatformCalls);
        }

        [Fact]
        public void AssistantSaveRefusesANameOrNumberTakenInTheSameCategoryAndWarnsOfAForbiddenOne()
        {
            // Traced case by case: "red"/09 in 10 clashes by name with entry 1 (error). "blue"/08
            // in 10 matches the forbidden entry 2 (warning only). "huge"/01 in 20 clashes by
            // number with "large" (error). "red"/07 in 20 is free because names are checked per
            // category. Id 1 is entry 1 itself, so its own name and number raise nothing.
            var result = Job.Run(new
            {
                plugin = Ns + "Assistant.Save", form = "BOS_ASSISTANTDATA_DETAIL", operation = "Save", sql = new[] { AssistantRows },
                entities = new[] { Value(0, 10, "09", "red"), Value(0, 10, "08", "blue"), Value(0, 20, "01", "huge"), Value(0, 20, "07", "red"), Value(1, 10, "01", "red") },
                show = new[] { "SELECT FNUMBER FROM T_BAS_ASSISTANTDATAENTRY WHERE FENTRYID > 4" }
            });

            var errors = result.Result.ValidationErrors;
            Assert.Equal(3, errors.Count);
            Assert.Equal(ErrorLevel.Error, errors.Single(e => e.Message.Contains("名称为\"red\"")).Level);
            Assert.Equal(ErrorLevel.Warning, errors.Single(e => e.Message.Contains("禁用状态的名称为\"blue\"")).Level);
            Assert.Contains(errors, e => e.Message == "辅助资料类别\"C20\"中已存在编码为\"01\"的辅助资料!");
            // Only the "07" value reaches the table among new rows; the warned "blue" value is not
            // written either, and the Id 1 entity is not a new row.
            Assert.Equal(new[] { "07" }, Job.Column(result.Show(0), "FNUMBER"));
        }

        [Fact]
        public void AssistantDeleteRemovesTheValuesAndClearsTheirCategories()
        {
            // Entry 1 is in category 10 and entries 3 and 4 are both in 20, so two cache calls are
            // expected, not three: one per category, in the order 10 then 20.
            var result = Assistant("Delete", "Delete", new[] { 1, 3, 4 });

            Assert.True(result.IsSuccess, result.Text);
            Assert.Equal(new[] { "2" }, Job.Column(result.Show(0), "FENTRYID"));
            Assert.Equal(new[] { "ids=10", "ids=20" }, result.PlatformCalls.Where(c => c.StartsWith("BusinessDataService")).Select(c => c.Split(' ').Last()));
        }

        [Fact]
        public void AssistantDeleteAndUnAuditRefuseAValueThatANeedRefersTo()
        {
            // Entry 2 is the one the need refers to. Delete runs over 1 and 2; unaudit runs over 2
            // and 3.
            var delete = Assistant("Delete", "Delete", new[] { 1, 2 });
            var unAudit = Assistant("AssistantDataUnAudit", "UnAudit", new[] { 2, 3 });

            Assert.Equal("辅助资料02已被T_BAS_ENTERPRISENEEDS.FNEEDTYPE引用，不能删除或反审核。", Assert.Single(delete.Result.ValidationErrors).Message);
            // The refusal is per entity: entry 1 is still deleted while 2 stays.
            Assert.Equal(new[] { "2", "3", "4" }, Job.Column(delete.Show(0), "FENTRYID"));
            Assert.Equal("2", Assert.Single(unAudit.Result.ValidationErrors).BillPKID);
            // Entry 3 goes through and only 2 is refused, which the message counts as 1 of 2.
            Assert.Contains("UnAudit: 1 of 2 entities done", unAudit.Result.Messages);
        }

        [Fact]
        public void AssistantDeleteOfMoreThanTenValuesReadsTheirCategoriesThroughTheListParameter()
        {
            // Twelve keys, more than ten, is the case the fact's name ties to the list parameter
            // (the fn_StrSplit select that StringUtils.GetSqlWithCardinality builds). Categories
            // are 10 + id % 3, so 1→11, 2→12, 3→10, giving three distinct categories. Row 13 is
            // outside the keys and survives.
            var result = Job.Run(new
            {
                plugin = Ns + "Assistant.Delete", form = "BOS_ASSISTANTDATA_DETAIL", operation = "Delete", ids = Enumerable.Range(1, 12).ToArray(),
                sql = new[] { "INSERT INTO T_BAS_ASSISTANTDATAENTRY (FENTRYID, FID, FNUMBER) SELECT value, 10 + value % 3, value FROM json_each('[1,2,3,4,5,6,7,8,9,10,11,12,13]')" },
                show = new[] { AssistantShow }
            });

            Assert.Equal(new[] { "13" }, Job.Column(result.Show(0), "FENTRYID"));
            // Distinct and OrderBy make the check independent of how many calls each category gets
            // and in what order.
            Assert.Equal(new[] { "ids=10", "ids=11", "ids=12" }, result.PlatformCalls.Where(c => c.StartsWith("BusinessDataService")).Select(c => c.Split(' ').Last()).Distinct().OrderBy(c => c));
        }

        [Fact]
        public void AssistantClearCacheClearsTheCategoryOfEachValueAndTheFactorItems()
        {
            // Entry 1 lies in category 10 and entry 3 in 20. The context's dbId K3 reappears in
            // both the dbId and the key of the final factor-items clear.
            var result = Job.Run(new { plugin = Ns + "Assistant.AssistantClearCacheServicePlugIn", form = "BOS_ASSISTANTDATA_DETAIL", operation = "ClearCache", context = new { dbId = "K3" }, ids = new[] { 1, 3 }, sql = new[] { AssistantRows } });

            // The whole call list is compared, so any extra call or a change of order fails this
            // fact.
            Assert.Equal(new[]
            {
                "BusinessDataService.ClearCache type=FBillHead table=T_BAS_ASSISTANTDATAENTRY ids=10",
                "BusinessDataService.ClearCache type=FBillHead table=T_BAS_ASSISTANTDATAENTRY ids=20",
                "CacheUtil.ClearCache dbId=K3 region=GL.SetFactorInforItems key=K3.GetFactorInfor.SetComboItems"
            }, result.PlatformCalls);
        }

        private static PlugInHost.RunResult DeleteAttachments(params int[] ids)
        {
            return Job.Run(new
            {
                plugin = Ns + "Attachment.AttachmentListDeletePlugIn", form = "BOS_Attachment", operation = "Delete", context = new { dbId = "K3" }, ids,
                sql = new[]
                {
                    "INSERT INTO T_BAS_FILESERVERURL (FID, FURL, FISDEFAULT) VALUES (1, 'http://b/', '0'), (2, 'http://a/', '1')",
                    "INSERT INTO T_BAS_ATTACHMENT (FID, FFILEID) VALUES (1, 'f1'), (2, 'f2'), (3, ''), (4, 'f4')"
                },
                show = new[] { "SELECT FID FROM T_BAS_ATTACHMENT" }
            });
        }

        [Fact]
        public void AttachmentDeleteAsksTheDefaultFileServerToDeleteEachFile()
        {
            // Attachments 2 and 4 both carry file ids, so each gets one post.
            var result = DeleteAttachments(2, 4);

            Assert.Equal(new[] { "1", "3" }, Job.Column(result.Show(0), "FID"));
            Assert.Equal(2, result.PlatformCalls.Count);
            Assert.All(result.PlatformCalls, call => Assert.StartsWith("HttpUtil.PostAsync url=http://a/FileServiceHandler.ashx?method=Delete&tk=", call));
            // Split(' ')[1] is the "url=..." field. The tk value ends with the payload and a
            // trailing dot, because PathUtils.EncodeJsonWebToken builds header.payload. with an
            // empty signature.
            Assert.EndsWith(".eyJmaWxlSWQiOiJmMiIsImRiSWQiOiJLMyJ9.", result.PlatformCalls[0].Split(' ')[1]); // {"fileId":"f2","dbId":"K3"}
            Assert.EndsWith(".eyJmaWxlSWQiOiJmNCIsImRiSWQiOiJLMyJ9.", result.PlatformCalls[1].Split(' ')[1]); // {"fileId":"f4","dbId":"K3"}
            // Attachment 3 has an empty file id, so deleting 3 and 1 posts only for 1.
            Assert.Single(DeleteAttachments(3, 1).PlatformCalls);
        }

        [Fact]
        public void AttachmentSaveNamesTheBillOfEachSavedAttachmentFallingBackToChinese()
        {
            // The context asks for lcid 1033, yet the expected bill name is the Chinese one, as
            // the fact's name says.
            var result = Job.Run(new
            {
                plugin = Ns + "Attachment.AttachmentSavePlugIn", form = "BOS_Attachment", operation = "Save", context = new { lcid = 1033 },
                entities = new[]
                {
                    new { Id = 0, FileId = "f1", AttachmentName = "a.pdf", BillType = "BOS_ASSISTANTDATA_DETAIL", BillNo = "01" },
                    new { Id = 0, FileId = "f2", AttachmentName = "b.pdf", BillType = "BOS_ASSISTANTDATA_DETAIL", BillNo = "02" }
                }
            });

            Assert.True(result.IsSuccess, result.Text);
            // One message per saved attachment in entity order, combining the bill name, BillNo
            // and AttachmentName.
            Assert.Equal(new[] { "辅助资料01，a.pdf 保存成功！", "辅助资料02，b.pdf 保存成功！" }, result.Result.OperateResult.Select(r => r.Message));
        }

        [Fact]
        public void PrintTaskDeleteRemovesTheDetailsOfTheTasksEntries()
        {
            // Task 3 owns entry 31 and detail 311. Tasks 1 and 2 own entries 11, 12 and 21 and,
            // through them, details 111, 121 and 211.
            var result = Job.Run(new
            {
                plugin = Ns + "BackgroundPrintTask.BackgroundPrintTaskDeletePlugIn", form = "BOS_PrintTask", operation = "Delete", ids = new[] { 1, 2 },
                sql = new[]
                {
                    "INSERT INTO T_BOS_PRINTTASK (FID) VALUES (1), (2), (3)",
                    "INSERT INTO T_BOS_PRINTTASKENTRY (FENTRYID, FID) VALUES (11, 1), (12, 1), (21, 2), (31, 3)",
                    "INSERT INTO T_BOS_PRINTTASKDETAIL (FDETAILID, FENTRYID) VALUES (111, 11), (121, 12), (211, 21), (311, 31)"
                },
                show = new[] { "SELECT FDETAILID FROM T_BOS_PRINTTASKDETAIL", "SELECT FENTRYID FROM T_BOS_PRINTTASKENTRY" }
            });

            // Details are removed through their entries' link to the deleted tasks, so only task
            // 3's detail is left.
            Assert.Equal(new[] { "311" }, Job.Column(result.Show(0), "FDETAILID"));
            Assert.Equal(new[] { "31" }, Job.Column(result.Show(1), "FENTRYID"));
        }

        [Fact]
        public void BaseDataDeleteLetsTheDeleteGoThrough()
        {
            // Nothing refers to these groups, so the plug-in raises no refusal and groups 2 and 3
            // go.
            var result = Job.Run(new
            {
                plugin = Ns + "BaseData.BaseDataDeletePlugIn", form = "BD_MaterialGroup", operation = "Delete", ids = new[] { 2, 3 },
                sql = new[] { "INSERT INTO T_BD_MATERIALGROUP (FID, FNUMBER) VALUES (1, '01'), (2, '02'), (3, '03')" },
                show = new[] { "SELECT FID FROM T_BD_MATERIALGROUP" }
            });

            Assert.Equal(new[] { "1" }, Job.Column(result.Show(0), "FID"));
        }

        /// <summary>
        /// N1 and N3 have treatment 1 and N2 has treatment 2. Publish records 1 to 3 point to N1 to
        /// N3. Every need starts with the given deal status, and operationId selects the operation.
        /// </summary>
        private static PlugInHost.RunResult Needs(string plugin, string form, int operationId, object ids, string status)
        {
            return Job.Run(new
            {
                plugin = Ns + "EnterpriseNeeds." + plugin, form, operation = "Audit", operationId, ids,
                sql = new[]
                {
                    "INSERT INTO T_BAS_ENTERPRISENEEDS (FID, FTREATMENT, FDEALSTATUS) VALUES ('N1', '1', '" + status + "'), ('N2', '2', '" + status + "'), ('N3', '1', '" + status + "')",
                    "INSERT INTO T_BAS_PUBLISHNEEDS (FID, FNEEDID) VALUES (1, 'N1'), (2, 'N2'), (3, 'N3')"
                },
                show = new[] { "SELECT FDEALSTATUS FROM T_BAS_ENTERPRISENEEDS ORDER BY FID" }
            });
        }

        [Fact]
        public void EnterpriseNeedsAuditAndUnAuditSetTheDealStatusOfNeedsTreatedThemselves()
        {
            // Operation 1 on N1 and N2 from status 0 sets only N1 (treatment 1) to 1. Operation 26
            // from status 1 sets only N1 back to 0. Operation 8 changes nothing. N3 is never
            // selected.
            Assert.Equal(new[] { "1", "0", "0" }, Job.Column(Needs("EnterpriseNeedsPlugIn", "KDX_EnterpriseNeeds", 1, new[] { "N1", "N2" }, "0").Show(0), "FDEALSTATUS"));
            Assert.Equal(new[] { "0", "1", "1" }, Job.Column(Needs("EnterpriseNeedsPlugIn", "KDX_EnterpriseNeeds", 26, new[] { "N1", "N2" }, "1").Show(0), "FDEALSTATUS"));
            Assert.Equal(new[] { "0", "0", "0" }, Job.Column(Needs("EnterpriseNeedsPlugIn", "KDX_EnterpriseNeeds", 8, new[] { "N1" }, "0").Show(0), "FDEALSTATUS"));
        }

        [Fact]
        public void PublishNeedsClosesThePublishedNeedsTreatedByPublishing()
        {
            // Publishing touches only the need with treatment 2, which is N2, whose status becomes
            // 1.
            Assert.Equal(new[] { "0", "1", "0" }, Job.Column(Needs("PublishNeedsPlugIn", "KDX_PublishNeeds", 0, new[] { 1, 2, 3 }, "0").Show(0), "FDEALSTATUS"));
        }

        /// <summary>
        /// S1 changes name (a→a2), unit (1→2) and interval (30→2), keeping its time. S2 changes
        /// only its cron, from empty to "0 0 8 * * ?". writeOperateLog decides whether the changes
        /// are reported.
        /// </summary>
        private static PlugInHost.RunResult SaveSchedules(bool writeOperateLog)
        {
            return Job.Run(new
            {
                plugin = Ns + "ScheduleService.ScheduleServiceSavePlugIn", form = "BOS_ScheduleService", operation = "Save", operationId = 8, writeOperateLog,
                sql = new[] { "INSERT INTO T_BAS_SCHEDULEINFO (FID, FNAME, FEXECUTEINTERVAL, FEXECUTEINTERVALUNIT, FEXECUTETIME, FCRON) VALUES ('S1', 'a', 30, 1, '2026-12-01 02:00:00', ''), ('S2', 'b', 1, 2, '2026-12-01 08:00:00', '')" },
                entities = new[]
                {
                    new { Id = "S1", Name = "a2", ExecuteInterval = 2, ExecuteIntervalUnit = 2, ExecuteTime = "2026-12-01 02:00:00", Cron = "" },
                    new { Id = "S2", Name = "b", ExecuteInterval = 1, ExecuteIntervalUnit = 2, ExecuteTime = "2026-12-01 08:00:00", Cron = "0 0 8 * * ?" }
                }
            });
        }

        [Fact]
        public void ScheduleSaveLogsTheChangesOfEachSchedule()
        {
            var results = SaveSchedules(true).Result.OperateResult;

            // Units 1 and 2 are shown as 分钟 and 小时. The lines come in the order name, unit,
            // interval.
            Assert.Equal(new[] { "名称已修改：修改前【a】，修改后【a2】", "间隔单位已修改：修改前【分钟】，修改后【小时】", "间隔时间已修改：修改前【30】，修改后【2】" },
                results[0].ExtraMessage.Split(System.Environment.NewLine, System.StringSplitOptions.RemoveEmptyEntries));
            Assert.Equal("Cron表达式已修改：修改前【】，修改后【0 0 8 * * ?】", results[1].ExtraMessage.Trim());
            // Without writeOperateLog no result carries an extra message.
            Assert.All(SaveSchedules(false).Result.OperateResult, r => Assert.Null(r.ExtraMessage));
        }

        private static PlugInHost.RunResult SaveNews(params int[] ids)
        {
            // Row 1 stores this whole hex text as its image bytes, row 2 holds only four bytes,
            // and row 3 has no image at all.
            const string png = "89504E470D0A1A0A0000000D4948445200000002000000020802000000FDD49A730000001049444154789C6338212707440C100A001F260411A28F22AF0000000049454E44AE426082";
            return Job.Run(new
            {
                plugin = Ns + "EnterpriseNews.Save", form = "BOS_EnterpriseNews", operation = "Save", ids,
                sql = new[] { "INSERT INTO T_BAS_ENTERPRISENEWS (FID, FTITLE, FIMAGE) VALUES (1, 'a', X'" + png + "'), (2, 'b', X'89504E47'), (3, 'c', NULL)" }
            });
        }

        [Fact]
        public void EnterpriseNewsSaveAcceptsARealPngAndRefusesBrokenBytes()
        {
            // A missing image passes as well as a complete one.
            Assert.Empty(SaveNews(1, 3).Result.ValidationErrors);
            var broken = SaveNews(2, 1);
            Assert.Equal("保存不成功。原因：上传的标题图片已损坏。请重新上传图片。", Assert.Single(broken.Result.ValidationErrors).Message);
            Assert.Contains("Save: 1 of 2 entities done", broken.Result.Messages);
            // The refusal follows row 2 whichever entity precedes it.
            Assert.Equal("2", Assert.Single(SaveNews(1, 2).Result.ValidationErrors).BillPKID);
            Assert.Equal("2", Assert.Single(SaveNews(3, 2).Result.ValidationErrors).BillPKID);
        }

        [Fact]
        public void FileServerDirectorySaveLeavesTheSavedDirectoryTheOnlyDefault()
        {
            // Directory 1 starts as the default. The new default directory (Id 0) is stored as row
            // 3.
            var result = Job.Run(new
            {
                plugin = Ns + "FileServer.FileServerDirectorySavePlugIn", form = "BOS_FileServerDir", operation = "Save",
                sql = new[] { "INSERT INTO T_BAS_FileServerDirinfo (FFileServerDirID, FIsDefault) VALUES (1, '1'), (2, '0')" },
                entities = new object[] { new { Id = 0, Directory = "/x", IsDefault = true }, new { Id = 2, Directory = "/y", IsDefault = false } },
                show = new[] { "SELECT FIsDefault FROM T_BAS_FileServerDirinfo ORDER BY FFileServerDirID" }
            });

            // Reading by id 1, 2, 3, the old default 1 is cleared, 2 stays 0, and the new row 3
            // alone is 1.
            Assert.Equal(new[] { "0", "0", "1" }, Job.Column(result.Show(0), "FIsDefault"));
        }

        [Fact]
        public void FileServerUrlSaveDropsTheCachedAddress()
        {
            var result = Job.Run(new
            {
                plugin = Ns + "FileServer.FileServerUrlSavePlugIn", form = "BOS_FileServerUrl", operation = "Save", context = new { dbId = "K3" },
                entities = new[] { new { Id = 0, Url = "http://a/", IsDefault = "1" }, new { Id = 0, Url = "http://b/", IsDefault = "0" } },
                show = new[] { "SELECT FURL FROM T_BAS_FILESERVERURL" }
            });

            Assert.Equal(2, result.Show(0).Rows.Count);
            // Although two addresses are saved, only one cache removal is recorded, for primary
            // key 1.
            Assert.Equal("DataEntityCacheManager.RemoveCacheByPrimaryKey dbId=K3 type=FBillHead pk=1", Assert.Single(result.PlatformCalls));
        }

        /// <summary>
        /// Material groups form the chain 1→2→3 plus a separate root 4. The level table starts with
        /// stale self rows for 3 and 5. Shows are: levels as group:parent:level, remaining job ids,
        /// schedule status and notes, and jobs with status '1'.
        /// </summary>
        private static PlugInHost.RunResult UpdateGroups(string jobs)
        {
            return Job.Run(new
            {
                plugin = Ns + "FormGroup.FormGroupUpdateSchedualService", scheduleId = "S1",
                sql = new[]
                {
                    "INSERT INTO T_BAS_SCHEDULEINFO (FID, FNAME, FEXECUTEINTERVAL, FEXECUTEINTERVALUNIT, FEXECUTETIME) VALUES ('S1', 'g', 1, 1, '2026-12-01 02:00:00')",
                    "INSERT INTO T_BD_MATERIALGROUP (FID, FPARENTID) VALUES (1, 0), (2, 1), (3, 2), (4, 0)",
                    "INSERT INTO T_BAS_FORMGROUPLEVEL (FGROUPTABLE, FGROUPID, FPARENTID, FLEVEL) VALUES ('T_BD_MATERIALGROUP', 3, 3, 0), ('T_BD_MATERIALGROUP', 5, 5, 0)",
                    "INSERT INTO T_BAS_GroupLevUpdateJob (FID, FGROUPTABLE, FGROUPID, FTYPE, FSTATUS, FDATE) VALUES " + jobs
                },
                show = new[] { "SELECT FGROUPID || ':' || FPARENTID || ':' || FLEVEL AS L FROM T_BAS_FORMGROUPLEVEL ORDER BY 1", "SELECT FID FROM T_BAS_GroupLevUpdateJob", "SELECT FSTATUS, FNOTES FROM T_BAS_SCHEDULEINFO", "SELECT FID FROM T_BAS_GroupLevUpdateJob WHERE FSTATUS = '1' ORDER BY FID" }
            });
        }

        [Fact]
        public void FormGroupUpdateRebuildsAndDeletesTheLevelsOfTheJobsGroups()
        {
            // Job 1 (type 1, waiting) rebuilds group 3: ancestor 1 at level 2, 2 at level 1,
            // itself at 0. Job 2 (type 2) deletes group 5's levels. Job 3 is already '1', and job
            // 4 dates from 2020; neither gives group 4 any levels.
            var result = UpdateGroups("(1, 'T_BD_MATERIALGROUP', 3, 1, '0', datetime('now')), (2, 'T_BD_MATERIALGROUP', 5, 2, '0', datetime('now')), (3, 'T_BD_MATERIALGROUP', 4, 1, '1', datetime('now')), (4, 'T_BD_MATERIALGROUP', 4, 1, '0', '2020-01-01')");

            Assert.Equal(new[] { "3:1:2", "3:2:1", "3:3:0" }, Job.Column(result.Show(0), "L"));
            // Only the two handled jobs remain. Job 3 (already '1') and job 4 (from 2020) are
            // gone.
            Assert.Equal(new[] { "1", "2" }, Job.Column(result.Show(1), "FID"));
            Assert.Equal("0", Job.Column(result.Show(2), "FSTATUS")[0]);
        }

        [Fact]
        public void FormGroupUpdateDeletesTheLevelsOfEachJobsOwnTable()
        {
            // Job 2 names group 3 in T_BD_CUSTOMERGROUP, so group 3's row of the material table
            // keeps its 3:3:0.
            var result = UpdateGroups("(1, 'T_BD_MATERIALGROUP', 5, 2, '0', datetime('now')), (2, 'T_BD_CUSTOMERGROUP', 3, 2, '0', datetime('now'))");

            Assert.Equal(new[] { "3:3:0" }, Job.Column(result.Show(0), "L"));
            // Both handled jobs end with status '1'.
            Assert.Equal(new[] { "1", "2" }, Job.Column(result.Show(3), "FID"));
        }

        [Fact]
        public void FormGroupUpdateStopsItsScheduleWhenNoJobIsWaiting()
        {
            // With only a job already marked '1', nothing is waiting: the schedule is set to 1
            // with a note, and the job table ends empty.
            var result = UpdateGroups("(1, 'T_BD_MATERIALGROUP', 3, 1, '1', datetime('now'))");

            Assert.Equal("1", Job.Column(result.Show(2), "FSTATUS")[0]);
            Assert.StartsWith("分组级次计划表中没有需要更新的数据，自动停止执行计划", Job.Column(result.Show(2), "FNOTES")[0]);
            Assert.Empty(result.Show(1).Rows);
        }

        /// <summary>
        /// The context's system zone is 1 and the user's zone is 2. User zhang's parameters name
        /// zone 3 through the key UserTImeZone_Id, spelled as it stands; li's parameters name none.
        /// Zone 4 is used by nobody.
        /// </summary>
        private static PlugInHost.RunResult TimeZones(string plugin, string operation, params int[] ids)
        {
            return Job.Run(new
            {
                plugin = Ns + "Globalization." + plugin, form = "BOS_TimeZone", operation, context = new { timeZoneId = 1, userTimeZoneId = 2 }, ids,
                sql = new[]
                {
                    "INSERT INTO T_BAS_TIMEZONE (FID, FNUMBER, FSTANDARDNAME) VALUES (1, 'Z1', 'one'), (2, 'Z2', 'two'), (3, 'Z3', 'three'), (4, 'Z4', 'four')",
                    "INSERT INTO T_SEC_USER (FUSERID, FNAME) VALUES (100001, 'zhang'), (100002, 'li')",
                    "INSERT INTO T_BAS_USERPARAMETER (FID, FUSERID, FPARAMETEROBJID, FPARAMETERS) VALUES (1, 100001, 'BD_LocalizationSettings', '{\"UserTImeZone_Id\": 3}'), (2, 100002, 'BD_LocalizationSettings', '{}')"
                },
                show = new[] { "SELECT FID FROM T_BAS_TIMEZONE" }
            });
        }

        [Fact]
        public void TimeZonesDeleteRefusesTheZonesOfTheSystemTheUserAndOtherUsers()
        {
            // Each refused zone gets its own message, in key order. Only zone 4 is deleted.
            var result = TimeZones("TimeZonesDeletePlugIn", "Delete", 1, 2, 3, 4);

            Assert.Equal(new[] { "时区one[Z1]为当前系统默认时区!", "时区two[Z2]为当您的默认时区!", "时区three[Z3]为用户zhang的默认时区!" }, result.Result.ValidationErrors.Select(e => e.Message));
            Assert.Equal(new[] { "1", "2", "3" }, Job.Column(result.Show(0), "FID"));
        }

        [Fact]
        public void TimeZonesUnAuditRefusesAZoneInUse()
        {
            // Zone 3 is held by zhang's parameters and is refused; zone 4 passes.
            var result = TimeZones("TimeZonesUnAuditPlugIn", "UnAudit", 3, 4);

            Assert.Equal("3", Assert.Single(result.Result.ValidationErrors).BillPKID);
            Assert.Contains("UnAudit: 1 of 2 entities done", result.Result.Messages);
        }

        [Fact]
        public void GroupSaveRefusesAGroupThatIsItsOwnParent()
        {
            // The new group 01.01 under 1 is stored as 3. Group 2 names itself as parent and is
            // refused.
            var result = Job.Run(new
            {
                plugin = Ns + "Group.GroupFieldSaveSerPlugin", form = "BD_MaterialGroup", operation = "Save",
                sql = new[] { "INSERT INTO T_BD_MATERIALGROUP (FID, FNUMBER, FPARENTID) VALUES (1, '01', 0), (2, '02', 0)" },
                entities = new[] { new { Id = 0, Number = "01.01", ParentId = 1 }, new { Id = 2, Number = "02", ParentId = 2 } },
                show = new[] { "SELECT FID || ':' || FPARENTID AS G FROM T_BD_MATERIALGROUP ORDER BY FID" }
            });

            Assert.Equal("当前分组的主键与上级分组主键相同，请调整数据", Assert.Single(result.Result.ValidationErrors).Message);
            // The refused group keeps its old parent 0.
            Assert.Equal(new[] { "1:0", "2:0", "3:1" }, Job.Column(result.Show(0), "G"));
        }

        private static object NetCtrlRecord(string id, long userId, string desc)
        {
            // The deletion message is built from UserId.Name plus OperationDesc, NetCtrlID.Name,
            // NetCtrlType.Name and Time.
            return new { Id = id, NetCtrlID = new { Id = 7, Name = "edit" }, NetCtrlType = new { Id = "T1", Name = "mutex" }, UserId = new { Id = userId, Name = "u" + userId }, OperationDesc = desc, Time = "t" };
        }

        [Fact]
        public void NetCtrlMonitorDeleteDescribesEachDeletedRecordAndRefusesAnotherUsersRecentOne()
        {
            // The current user is 100001 and the minimum age is 30 minutes. r1 is the user's own
            // recent record, r2 another user's record with a fixed time, and r3 another user's
            // record stamped now.
            var result = Job.Run(new
            {
                plugin = Ns + "NetworkCtrl.NetCtrlMonitorDeletePlugIn", form = "BOS_NetCtrlMonitor", operation = "Delete",
                context = new { userId = 100001 }, configuration = new { NetCtrlMonitorDeleteMinTime = 30 },
                sql = new[] { "INSERT INTO T_BAS_NETWORKCTRLRECORDS (FID, FUSERID, FTIME) VALUES ('r1', 100001, datetime('now', 'localtime')), ('r2', 100002, '2026-01-01'), ('r3', 100002, datetime('now', 'localtime'))" },
                entities = new[] { NetCtrlRecord("r1", 100001, "save"), NetCtrlRecord("r2", 100002, "audit"), NetCtrlRecord("r3", 100002, "unaudit") },
                show = new[] { "SELECT FID FROM T_BAS_NETWORKCTRLRECORDS" }
            });

            var error = Assert.Single(result.Result.ValidationErrors);
            Assert.Equal(ErrorLevel.SysFatalError, error.Level);
            Assert.Equal("[]网控创建没有超过30分钟，不能删除!", error.Message);
            // r1 and r2 are deleted; only r3, another user's record younger than the limit, is
            // kept, with a SysFatalError.
            Assert.Equal(new[] { "r3" }, Job.Column(result.Show(0), "FID"));
            // OperateResult[1] belongs to r2, the second entity.
            Assert.Equal("删除“u100002的audit”的冲突操作记录成功。该网控名称为“edit”，网控类型为“mutex”，启动时间为“t”。", result.Result.OperateResult[1].Message);
        }

        private static PlugInHost.RunResult EditTemplate(string formId)
        {
            // Two new templates: the first for formId, the second for BOS_TimeZone, both of model
            // type 200. The domain model row 1400 is the one the stored XML names.
            return Job.Run(new
            {
                plugin = Ns + "Mobile.MobTmpEditService", form = "BOS_MobileTemplate", operation = "Save",
                sql = new[] { "INSERT INTO T_META_DOMAINMODEL (FID, FMETADATASERVICECLASS) VALUES (1400, '')" },
                entities = new[] { new { Id = 0, FObjectTypeId = new { Id = formId, ModelTypeId = 200 } }, new { Id = 0, FObjectTypeId = new { Id = "BOS_TimeZone", ModelTypeId = 200 } } },
                show = new[] { "SELECT FMODELTYPEID, FOBJECTXML FROM T_MOB_TEMPLATE ORDER BY FID" }
            });
        }

        [Fact]
        public void MobileTemplateEditStoresTheXmlOfTheTemplatesForm()
        {
            var result = EditTemplate("BD_MaterialGroup");

            // Row 0 in FID order is the first entity's template.
            Assert.Equal("200", Job.Column(result.Show(0), "FMODELTYPEID")[0]);
            Assert.StartsWith("<FormMetadata DomainModel=\"1400\" Id=\"BD_MaterialGroup\" Name=\"BD_MaterialGroup\"><Entity Key=\"FBillHead\" Table=\"T_BD_MATERIALGROUP\"><Field Key=\"FNumber\"", Job.Column(result.Show(0), "FOBJECTXML")[0]);
            // the platform answers null for a form that nothing describes, which the plug-in does not check
            Assert.Contains(EditTemplate("NO_SUCH_FORM").Result.Messages, m => m.StartsWith("NullReferenceException"));
        }

        private static PlugInHost.RunResult SaveAccount(object isDefault)
        {
            // Account 1 already has entry a as its default and b as not default. The new account's
            // entry c takes the given IsDefault, and d is false.
            return Job.Run(new
            {
                plugin = Ns + "Mobile.WXOfficialAccountSavePlugIn", form = "BOS_WXOfficialAccount", operation = "Save",
                sql = new[] { "INSERT INTO T_BAS_WXOFFICIALACCOUNT (FID) VALUES (1)", "INSERT INTO T_BAS_WXOFFICIALACCOUNTENTRY (FENTRYID, FID, FAPPID, FISDEFAULT) VALUES (1, 1, 'a', '1'), (2, 1, 'b', '0')" },
                entities = new[] { new { Id = 0, Name = "n", Entity = new[] { new { Id = 0, AppId = "c", IsDefault = isDefault }, new { Id = 0, AppId = "d", IsDefault = (object)false } } } },
                show = new[] { "SELECT FAPPID FROM T_BAS_WXOFFICIALACCOUNTENTRY WHERE FISDEFAULT = '1' ORDER BY FENTRYID" }
            });
        }

        [Fact]
        public void WeChatAccountSaveLeavesTheNewDefaultTheOnlyOne()
        {
            // With true, c becomes the only default and a is cleared. With the text "yes", c is
            // not taken as default, so a stays the only one.
            Assert.Equal(new[] { "c" }, Job.Column(SaveAccount(true).Show(0), "FAPPID"));
            Assert.Equal(new[] { "a" }, Job.Column(SaveAccount("yes").Show(0), "FAPPID"));
        }
    }
}
