/*
 * Tells whether an outline file name matches one of a fixed set of course names, ignoring letter
 * case.
 */
using System;
using System.IO;

namespace Allador.Util
{
	public static class LegacyCourses
	{
		public static bool IsLegacyCourse(string outlineFile)
		{
			// Only a backslash triggers stripping the directory, so a path with forward slashes is
			// compared whole; a null outlineFile throws here.
			if ( outlineFile.Contains("\\") )
				outlineFile = Path.GetFileName(outlineFile);

			// The name must match exactly with no extension, so "bs_pre.xml" is not treated as
			// legacy; comparison uses the current culture with case ignored, and repeated names in
			// the list do not change the result.
			return
				string.Compare(outlineFile, "40hrsp", true) == 0
				|| string.Compare(outlineFile, "40hr_Pre", true) == 0
				|| string.Compare(outlineFile, "40hr_Pre", true) == 0
				|| string.Compare(outlineFile, "bs_pre", true) == 0
				|| string.Compare(outlineFile, "Contact_Lens", true) == 0
				|| string.Compare(outlineFile, "cpcprog", true) == 0
				|| string.Compare(outlineFile, "PreLitig", true) == 0
				|| string.Compare(outlineFile, "40hrsp", true) == 0
				|| string.Compare(outlineFile, "NCPT_Hartwell", true) == 0
				|| string.Compare(outlineFile, "NCPT_Quinby", true) == 0
				|| string.Compare(outlineFile, "NCPT_Dorsett", true) == 0
				|| string.Compare(outlineFile, "NCPT_Linwood", true) == 0
				|| string.Compare(outlineFile, "SC_Fenmore", true) == 0
				|| string.Compare(outlineFile, "SC_Ashgrove", true) == 0
				|| string.Compare(outlineFile, "SC_Kettering", true) == 0
				|| string.Compare(outlineFile, "SC_Marlow", true) == 0
				|| string.Compare(outlineFile, "SC_Penrose", true) == 0
				|| string.Compare(outlineFile, "SC_Whitcomb", true) == 0
				|| string.Compare(outlineFile, "Simulated Surgery", true) == 0
				|| string.Compare(outlineFile, "bca_coach", true) == 0;
		}
	}
}
