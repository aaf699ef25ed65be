/*
 * Small static helpers: help-page link builders, a byte-count formatter, a forced garbage
 * collection and a path-length check.
 */
using System;

namespace Utils {
	public static class Helper {
		public static string GetHelpLink(string pageName) {
			return "http://helpcenter.example/IntermediatePHP/index.php?page=" + pageName;
		}
		public static string GetDirectlink(int pageId) {
			return "http://helpcenter.example/IntermediatePHP/index.php?pageId="+pageId;
		}
		public static string GetDirectlink(bool isDownloadLink, int downloadId) {
			if(isDownloadLink)
				return "http://helpcenter.example/IntermediatePHP/index.php?pageId=3&download="+downloadId;
			else
				return "http://www.helpcenter.example/IntermediatePHP/pages/"+downloadId+".avi";
		}
		/// <summary>
		/// The loop divides by 1024 once the value reaches 1000, up to TB. For example, 1536 gives
		/// 1.5KB and 1000 gives 0.98KB.
		/// </summary>
		public static string GetFormattedFilesize(Int64 bytes) {
			String[] Suffix = {"B", "KB", "MB", "GB", "TB"};
			double FileSize = (double)bytes;
			int I = 0;
			// Each step rounds to two decimals, values past TB stay in TB, and the number prints
			// in the current culture.
			while (FileSize >= 1000 && I < Suffix.Length - 1) {
				FileSize = Math.Round(FileSize / 1024, 2);
				I++;
			}
			return "" + FileSize + Suffix[I];
		}
		public static void CheckAndReleaseMemory() {
			GC.Collect();
			// Blocks until pending finalizers have run.
			GC.WaitForPendingFinalizers();
		}

        public static bool CheckFilePathLength(string path) {
            // Paths up to 245 characters pass; a null path throws.
            if (path.Length > 245)
                return false;
            else return true;
        }
	}
}
