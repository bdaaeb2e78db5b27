/*
 * Builds one MigrationOptions per migration in a batch, all sharing one new GUID with the index
 * appended. The first entry is marked start and the last is marked end, and email is sent only for
 * the last.
 */
using LorbeNix.Dto;
using System;
using System.Collections.Generic;

namespace LorbeNix.Extension
{
    public static class ExportClientsToMigrationOptions
    {
        public static List<MigrationOptions> GetMigrationOptions(int numberOfMigrations)
        {
            var options = new List<MigrationOptions>();
            var batchGuid = Guid.NewGuid();
            // When numberOfMigrations is zero or less, the loop never runs and an empty list is
            // returned.
            var sendEmailIndex = numberOfMigrations - 1;
            var index = 0;
            while (index < numberOfMigrations)
            {
                var migrationOption = new MigrationOptions
                {
                    BatchId = $"{batchGuid}_{index}",
                    SendEmail = sendEmailIndex == index
                };

                // The end check comes first, so with a single migration index 0 is marked end, not
                // start. With 3 migrations the signs are start, null, end and the ids are guid_0,
                // guid_1, guid_2.
                if(sendEmailIndex == index)
                {
                    migrationOption.BatchSign = "end";
                }
                else if(index == 0)
                {
                    migrationOption.BatchSign = "start";
                }
                else
                {
                    migrationOption.BatchSign = null;
                }

                options.Add(migrationOption);
                index++;
            }

            return options;
        }
    }
}
