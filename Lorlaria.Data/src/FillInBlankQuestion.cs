/*
 * Scores a fill-in-the-blank question by splitting the submitted answer on the '¯' character, one
 * part per blank in element order. Each part is trimmed and compared case-insensitively with its
 * blank's answer or, for blanks without a drop-down, with each alternate answer. AllowPartial and
 * the current exam's score method decide how matches become a score. Text export writes answers,
 * explanation texts and image filenames before the base export.
 */
using System;
using System.IO;
using System.Reflection;

namespace Lorlaria.Data
{
	public class FillInBlankQuestion : QuestionBase
	{
		int _maxAnswerLength;
		
		public FillInBlankQuestion()
		{
		}

		public object GetFieldValue(FieldInfo fi)
		{
			return fi.GetValue(this);
		}
	
		public void SetFieldValue(FieldInfo fi, object value)
		{
			fi.SetValue(this, value);
		}
		
		/// <summary>
		/// 答案最大长度
		/// </summary>
		public int MaxAnswerLength
		{
			get
			{
				return _maxAnswerLength;
			}
			set
			{
				// Clamps to the range 1 to 1024: 0 becomes 1, and 2000 becomes 1024.
				if (value < 1)
					_maxAnswerLength = 1;
				else if (value > 1024)
					_maxAnswerLength = 1024;
				else
					_maxAnswerLength = value;
			}
		}
		
		bool av = false;
		/// <summary>
		/// 是否部分正确
		/// </summary>
		public bool AllowPartial
		{
			get { return av; }
			set { av = value; }
		}
		
		public override double CalculateScore(string answer)
		{
			double pass = 0;
			double total = 0;
			// A null answer yields no parts, so every blank still adds to total but none can pass.
			string[] ss = (answer!=null)?answer.Split(new char[] { '¯' }, StringSplitOptions.None):new string[0];
			int i = 0;
			foreach (ElementBase e in Elements )
			{
				if (e is FillBlankElement)
				{
					if (i < ss.Length)
					{	
						if (String.Compare(((FillBlankElement)e).Answer.Trim(), ss[i].Trim(), StringComparison.InvariantCultureIgnoreCase) == 0)
							++pass;
						else if (((FillBlankElement)e).UseDropDown == false)
						{
							foreach (string s in ((FillBlankElement)e).AlternateAnswers)
							{
								if (String.Compare(s.Trim(), ss[i].Trim(), StringComparison.InvariantCultureIgnoreCase) == 0)
								{
									++pass;
									break;
								}
							}
						}
					}
					++total;
					++i;
				}
			}
			// With 3 blanks and 2 matches: Points scoring with partial credit returns 2, partial
			// credit otherwise returns 0.667, and no partial credit returns 0.
			if (Exam.Current.ScoreMethod == ScoreMethod.Points && AllowPartial) 
				return pass;
			if (AllowPartial) 
				return pass / total;
			return (pass == total)?1:0;
		}
		
		public override void ExportAsText(StreamWriter sw)
		{
			bool hasAnswer = false;
			sw.WriteLine(Language.Strings.AnswerTitle);
			foreach (ElementBase e in Elements )
			{
				if (e is FillBlankElement)
				{
					// hasAnswer turns true after the first blank, so the answer heading is written
					// once.
					if (hasAnswer == false)
						sw.WriteLine(Language.Strings.Answer);
					sw.Write(ExportFlowAsText(((FillBlankElement)e).Answer));
					if (((FillBlankElement)e).AlternateAnswers != null)
					{
						foreach (String s in ((FillBlankElement)e).AlternateAnswers)
							sw.Write(Language.Strings.Or + s);
					}
					sw.WriteLine("");
					hasAnswer = true;
				}
				else if (e is TextElement)
				{
					if (Exam.IsEmptyFlowDocument(((TextElement)e).Text))
						continue;
					// Text elements after a blank get an explanation heading; empty flow documents
					// are skipped.
					if (hasAnswer)
						sw.WriteLine(Language.Strings.Explaination);
					sw.WriteLine(ExportFlowAsText(((TextElement)e).Text));
				}
			}
			// A second pass lists image filenames after all answers and explanations.
			foreach (ElementBase e in Elements )
			{
				if (e is TextElement)
				{
					TextElement te = (TextElement)e;
					if (!String.IsNullOrEmpty(te.ImageFilename))
					{
						sw.WriteLine(Language.Strings.ImageFilenameTitle);
						sw.WriteLine(te.ImageFilename);
					}
				}
			}
			
			base.ExportAsText(sw);
		}
	}
}
