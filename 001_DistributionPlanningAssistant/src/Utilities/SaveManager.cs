/*
 * Serializes the session DataModel to .dpa files, either as a manual save named after the plan day
 * or as a timestamped autosave. Before every save, older autosaves are pruned so that only the
 * newest twenty by creation time remain. Both folder names are relative, so they resolve against
 * the process's current working directory.
 */
using DistributionPlanningAssistant.Model.Model;
using SRTools;
using System;
using System.IO;
using System.Linq;

namespace DistributionPlanningAssistant.Utilities
{
    public static class SaveManager
    {
        private const int NumberOfSavesToKeep = 20;
        private const string ManualSavesFolder = "ManualSaves";
        private const string AutoSavesFolder = "AutoSaves";

        public static void SaveSession(DataModel dataModel, bool isManual = false)
        {
            // Pruning runs before the new file is written, so right after an autosave up to 21
            // autosaves can exist.
            DeleteOldAutoSaves();

            var fileName = string.Empty;
            if (isManual)
            {
                // A manual save always produces the same file name for a given plan day.
                fileName = Path.Combine(ManualSavesFolder, dataModel.PlanForDay.ToString("dd-MM-yyyy") + ".dpa");

            }
            else
            {
                // The time part goes down to milliseconds, so autosaves within the same second
                // still get distinct names.
                fileName = Path.Combine(AutoSavesFolder, "auto " + DateTime.Now.ToString("dd-MM-yyyy HHmmss_fff") + ".dpa");
            }

            try
            {
                ObjectSerializer<DataModel> serializer = new ObjectSerializer<DataModel>();
                serializer.SaveSerializedObject(dataModel, fileName);
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        public static void DeleteOldAutoSaves()
        {
            // Files are sorted newest first and the first 20 are skipped; everything after that is
            // deleted. GetFiles throws if the AutoSaves folder does not exist.
            var filesToDelete = new DirectoryInfo(AutoSavesFolder).GetFiles().OrderByDescending(f => f.CreationTime).Skip(NumberOfSavesToKeep);
            if (filesToDelete.Count() != 0)
            {
                foreach (var file in filesToDelete)
                {
                    file.Delete();
                }
            }
        }
    }
}
