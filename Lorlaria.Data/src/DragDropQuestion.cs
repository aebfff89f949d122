/*
 * Holds the settings of a drag-and-drop question, scores a submitted answer string against its
 * drop zones, and writes the question out as plain text. Scoring first gathers drop zones into
 * rows by their Group value. It then walks the '¯'-separated answer tokens in step with those
 * zones and turns the match count into a result shaped by AllowPartial and the exam's score
 * method. Export lists drag item texts, other texts and then image filenames before handing over
 * to the base export.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using XSimDb;

namespace Lorlaria.Data
{
	public class DragDropQuestion:QuestionBase
	{
		public DragDropQuestion()
			: base()
		{
		}

		private bool _allowPartial;
		public bool AllowPartial { get { return _allowPartial; } set { _allowPartial = value; } }

		/// <summary>
		/// Reads the given reflected field from this instance, and SetFieldValue below writes one;
		/// both pass this as the target to FieldInfo.
		/// </summary>
		public object GetFieldValue(System.Reflection.FieldInfo fi)
		{
			return fi.GetValue(this);
		}

		public void SetFieldValue(System.Reflection.FieldInfo fi, object value)
		{
			fi.SetValue(this, value);
		}

		private bool _allowItemMultiUse;
		public bool AllowItemMultiUse { get { return _allowItemMultiUse; } set { _allowItemMultiUse = value; } }

		private bool _sideBySide;
		public bool SideBySide { get { return _sideBySide; } set { _sideBySide = value; } }

		private bool _dragStackHorizontal;
		public bool DragStackHorizontal { get { return _dragStackHorizontal; } set { _dragStackHorizontal = value; } }

		private bool _dropStackHorizontal;
		public bool DropStackHorizontal { get { return _dropStackHorizontal; } set { _dropStackHorizontal = value; } }

		private double _dragZoneWidthPercentage;
		public double DragZoneWidthPercentage { get { return _dragZoneWidthPercentage; } set { _dragZoneWidthPercentage = value; } }

		public override double CalculateScore(string answer)
		{
			double correctAnsweredCount = 0;
			double questionRowsCount = 0;
			// A null answer becomes a single empty token, which the loop below reads as "nothing
			// dropped".
			string[] results = (answer ?? "").Split(new char[] { '¯' });

			string previousGroup = T.U(15);

			List<List<ElementBase>> questionRows = new List<List<ElementBase>>();
			foreach (ElementBase element in this.Elements) {
				// not a DropElement?
				if (!(element is DropElement))
					continue;

				string group = ((DropElement)element).Group;
				// A zone without a group gets a fresh Guid, so it starts a row of its own.
				if (String.IsNullOrEmpty(group))
					group = Guid.NewGuid().ToString();

				// Only adjacent zones with matching groups (ignoring case) share a row, so a group
				// name that reappears after another group starts a new row.
				if (String.Compare(previousGroup, group, System.StringComparison.InvariantCultureIgnoreCase) != 0)
					questionRows.Add(new List<ElementBase>());

				questionRows[questionRows.Count - 1].Add(element);
				previousGroup = group;

				// This counts drop zones, not rows, and is the denominator for scoring.
				questionRowsCount++;
			}

			int row = 0;
			int pos = 0;
			HashSet<DropElement> matchedZones = new HashSet<DropElement>();
			foreach (string result in results) {
				// Tokens beyond the last zone are ignored.
				if (row > questionRows.Count - 1)
					break;

				// An empty token means nothing was dropped; any other token must parse as an
				// integer item id, or Convert.ToInt32 throws.
				int ansType = String.IsNullOrEmpty(result) ? -1 : Convert.ToInt32(result);
				// A token may satisfy any still-unmatched zone in its row, so order inside a group
				// does not matter: zones expecting ids 5 and 7 with answer "7¯5" score 2. A zone
				// with no CorrectElement is satisfied only by an empty token.
				foreach (DropElement question in questionRows[row]) {
					if (!matchedZones.Contains(question) && (question.CorrectElement == null && ansType == -1 ||
                        (question.CorrectElement != null && question.CorrectElement.PersistentId.Value == ansType))) {
                            correctAnsweredCount++;
                            matchedZones.Add(question);
						break;
					}
				}

				// Each token uses up one position in the current row, matched or not; after the
				// row's last position the walk moves to the next row and the matched set is reset.
				pos++;
				if (pos > questionRows[row].Count - 1) {
					pos = 0;
					row++;
					matchedZones.Clear();
				}
			}

			// With 4 zones and 3 matches, partial scoring returns 3 under points scoring or 0.75
			// otherwise, while all-or-nothing scoring returns 0.
			if (questionRowsCount == 0)
				// no DropElement found at all
				return 0;
			else if (Exam.Current.ScoreMethod == ScoreMethod.Points && AllowPartial)
				// returns the number of questions answered correctly
				return correctAnsweredCount;
			else if (AllowPartial)
				// return a percentage of the correct answers
				return correctAnsweredCount / questionRowsCount;
			else
				// return 1 if answered 100% correctly, 0 otherwise
				return correctAnsweredCount >= questionRowsCount ? 1 : 0;
		}

		public override void ExportAsText(StreamWriter sw)
		{
			bool answersWritten = false;

			sw.WriteLine(T.U(16));

			foreach (ElementBase element in this.Elements) {
				// DragElement derives from TextElement, so it must be tested first or drag items
				// would be written as plain text.
				if (element is DragElement) {
					// This heading line is written once, before the first drag item.
					if (!answersWritten)
						sw.WriteLine(T.U(17));

					sw.WriteLine(ExportFlowAsText(((DragElement)element).Text));

					answersWritten = true;
				} else if (element is TextElement) {
					if (Exam.IsEmptyFlowDocument(((TextElement)element).Text))
						continue;

					// Each non-empty text element that follows drag items gets a separator line
					// first.
					if (answersWritten)
						sw.WriteLine(T.U(18));

					sw.WriteLine(ExportFlowAsText(((TextElement)element).Text));
				}
			}

			// Images are listed after all texts; because of the type test, drag items with an
			// image filename are included too.
			foreach (ElementBase element in this.Elements.Cast<ElementBase>().Where(o => o is TextElement && !String.IsNullOrEmpty(((TextElement)o).ImageFilename))) {
				sw.WriteLine(T.U(19));
				sw.WriteLine(((TextElement)element).ImageFilename);
			}

			base.ExportAsText(sw);
		}
	}
}
