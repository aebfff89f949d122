/*
 * Turns a graded ViewerResponse into an HTML feedback fragment: a stylesheet link, a pass/fail
 * headline, general feedback, the answers grouped by kind, the simulation's explanation, extra
 * named sections, the score and the duration. GenerateHtml builds everything into one
 * StringBuilder and hands each answer to ProcessAnswer, which renders its detail lines as
 * indented, colour-coded rows behind a show/hide link. The explanation is cut down to its body and
 * has its content-page markers replaced with file text from the package. At the end, relative src
 * and href values are rewritten against the context's package path.
 */
namespace ValroDex.Resources
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Text;
	using System.Text.RegularExpressions;
	using GlobalCommon.Text;

	/// <summary>
	/// Generates an HTML representation of a ViewerResponse.
	/// </summary>
	/// <seealso cref="ViewerResponse"/>
	public class ResponseHtml
	{
		/// <summary>
		/// All members are static, so the private constructor keeps the class from being
		/// instantiated.
		/// </summary>
		private ResponseHtml()
		{
		}

		#region Members

		/// <summary>
		/// Group 1 is the path between the marker prefix and "/content/page", which
		/// TranslateContentUrls resolves under the package path. The pattern is built once and
		/// shared by all calls.
		/// </summary>
		internal static readonly Regex m_regexContentPage = new Regex(@"\[empack-path\]/(.*)/content/page");

		#endregion

		#region Internal Methods

		/// <summary>
		/// Highlight given to one detail line of an answer. Lines left at None are not rendered,
		/// and each other value maps to a background colour in ImpactColour.
		/// </summary>
		enum ItemImpact
		{
			None = 0,
			Positive = 1,
			Negative = 2,
			Unnecessary = 3
		}

		/// <summary>
		/// Appends nothing when the answer has no details. Otherwise the details are split on
		/// "&lt;br /&gt;": the first piece is the summary, and later pieces become item rows that
		/// stay hidden until the reader clicks Details.
		/// </summary>
		private static void ProcessAnswer( StringBuilder sb, Answer answer )
		{
			if ( answer.Details.Length > 0 )
			{
				sb.Append( "<div class=\"AnswerDetail\"><h2>" ); // open the div containing the answer
				if ( answer.AnswerType == AnswerType.UnnecessaryTask )
					sb.Append( "<span style=\"background-color:#FFA069;color:black\">Unnecessary Steps</span>" );
				else if ( answer.Credit == Credit.Pass )
					sb.Append( "Correct!" );
				else
					sb.Append("Incorrect");
				if ( answer.Details.Contains("<br />") )
				{
					string[] lines = answer.Details.Split(new string[] { "<br />" }, StringSplitOptions.RemoveEmptyEntries );
					if (lines.Length > 1)
					{
						StringBuilder sb2 = new StringBuilder();
						bool printListTags = false;
						int indent = 0;
						// Indent carries over between lines: a leading "-" raises it before the
						// row is drawn, and each trailing "-" lowers it afterwards. For example,
						// "-[red]x-" on a PerformTask answer is drawn at indent 1 (25px) in
						// lightgreen and leaves indent back at 0.
						for( int i = 1; i < lines.Length; i++ )
						{
							string line = lines[i], s = line;
							if (s.StartsWith("-"))
							{
								indent++;
								s = s.Remove(0, 1);
							}
							int outdent = 0;
							while (s.EndsWith("-"))
							{
								outdent++;
								s = s.Remove(s.Length - 1);
							}
							ItemImpact impact = ItemImpact.None;
							// Lines starting with "*" or "%" keep the None impact, so they are not
							// drawn, but their trailing dashes still lower the indent.
							if (!s.StartsWith("*") && !s.StartsWith("%"))
								switch (answer.AnswerType)
								{
									case AnswerType.Generic:
									case AnswerType.PerformTask:
										impact = s.StartsWith("[red]") ? ItemImpact.Positive : ItemImpact.Negative;
										break;
									case AnswerType.DoNotPerformTask:
										if (s.StartsWith("[red]"))
											impact = ItemImpact.Negative;
										break;
									case AnswerType.UnnecessaryTask:
										if (s.StartsWith("[red]"))
											impact = ItemImpact.Unnecessary;
										break;
								}
							// Drops the first character of every line, whichever marker it starts
							// with.
							s = s.Remove(0, 1);
							if (impact == ItemImpact.None)
							{
								for( int j = 1; j <= outdent; j++ )
									indent--;
							}
							else
							{
								int indentPixels = indent * 25;
								sb2.Append( string.Format(@"<div style=""margin-left:{0}px;background-color:{1}"">" + s + "</div>", indentPixels, ImpactColour(impact)) );
								printListTags = true;
								for( int j = 1; j <= outdent; j++ )
									indent--;
							}
						}
						if (printListTags)
						{
							// The element ids carry answer.Id so that each answer on the page
							// toggles its own hidden block. The Details link shows the block and
							// hides itself, and the hide link reverses that.
							sb.Append( lines[0] + String.Format(@"<br /><a id=""MoreDetails_{0}"" onclick=""document.getElementById('IncorrectDetails_{0}').style.display=''; this.style.display='none';"">Details</a><div id=""IncorrectDetails_{0}"" style=""display:none"">", answer.Id));
							sb.Append( string.Format(@"<div>Details: <a onclick=""document.getElementById('IncorrectDetails_{0}').style.display='none'; document.getElementById('MoreDetails_{0}').style.display='';"">hide</a></div>", answer.Id) );
							sb.Append( sb2 );
							sb.Append( "</div>" );
						}
						else
							sb.Append( lines[0] );
					}
					else
						sb.Append( answer.Details.Trim() );
				}
				else
					sb.Append( answer.Details );
				sb.Append( "</h2></div>" ); // close the div containing the answer
				// Actual details are appended outside the answer's div, and only when the answer
				// had details at all.
				if ( answer.ActualDetails.Length > 0 )
					sb.Append( "<div class=\"Actual\">" + answer.ActualDetails + "</div>" );
			}
		}

		private static string ImpactColour( ItemImpact impact )
		{
			switch ( impact )
			{
				case ItemImpact.Positive:
					return "lightgreen";
				case ItemImpact.Negative:
					return "pink";
				case ItemImpact.Unnecessary:
					return "#FFA069";
				default:
					return "transparent";
			}
		}

		/// <summary>
		/// Builds a phrase from the hour, minute and second parts and leaves out any part that is
		/// zero. For example, 3725 seconds (1:02:05) gives "1 hour 2 minutes 5 seconds". Whole days
		/// and fractions of a second are not shown, and a zero span gives an empty string.
		/// </summary>
		private static string FormatTextIntervalInSeconds( TimeSpan timeSpan )
		{
			string seconds = string.Empty;
			if ( timeSpan.Hours > 0 )
			{
				seconds = string.Format( "{0} hour{1}", timeSpan.Hours, timeSpan.Hours == 1 ? "" : "s" );
				timeSpan = timeSpan.Subtract( new TimeSpan( timeSpan.Hours, 0, 0 ) );
			}
			if ( timeSpan.Minutes > 0 )
			{
				seconds += string.Format( " {0} minute{1}", timeSpan.Minutes, timeSpan.Minutes == 1 ? "" : "s" );
				timeSpan = timeSpan.Subtract( new TimeSpan( 0, timeSpan.Minutes, 0 ) );
			}
			if ( timeSpan.Seconds > 0 )
				seconds += string.Format( " {0} second{1}", timeSpan.Seconds, timeSpan.Seconds == 1 ? "" : "s" );
			return seconds.Trim();
		}

		/// <summary>
		/// Generates an HTML representation of a ViewerResponse.
		/// </summary>
		public static string GenerateHtml( Resource resource, Context context, ViewerResponse response, string cssFilename, Hashtable sectionValues )
		{
			StringBuilder sb = new StringBuilder();

			sb.Append( "<link rel=\"stylesheet\" type=\"text/css\" href=\"" + cssFilename + "\" />" );

			sb.Append( "<div class=\"ResponseFeedback\" id=\"ScoreInfo\">" );

			string answers = "Skills";
			if ( response.Results.Answers.Count > 0 )
			{
				// set the span of Pass/Fail informative text
				answers = "Checked " + answers;

				// 'echo' the score at the top of the feedback sheet
				sb.Append( "<div class=\"ShortDescription\"><h2>" );
				if ( response.Results.Credit == Credit.Pass )
					sb.Append( string.Format( "Correct: {0} skills were checked correctly.", answers ) );
				else
					sb.Append( string.Format( "Incorrect: {0} skills were checked.", answers ) );
				sb.Append( "</h2></div>" );
			}
			else
				sb.Append( string.Format( "<div class=\"ShortDescription\"><h2>No {0} were checked.</h2></div>", answers ) );

			// If there is any feedback that should be shown, show it first
			if ( response.Results.Feedback.Length > 0 )
				sb.Append( "<div class=\"DetailedDescription\">" + response.Results.Feedback + "</div>" );

			if ( response.Results.Answers.Count > 0 )
			{
				sb.Append( "<div class=\"DetailedDescription\">" );

				// Answers go into three lists that each keep their original order. They are
				// rendered as separate sections: ordinary checked items first, then "Do Not"
				// items, then unnecessary steps.
				ArrayList answerList = new ArrayList();
				ArrayList doNotPerformAnswers = new ArrayList();
				ArrayList unnecessaryAnswers = new ArrayList();
				foreach ( Answer answer in response.Results.Answers )
					if ( answer.AnswerType == AnswerType.UnnecessaryTask )
						unnecessaryAnswers.Add( answer );
					else if ( answer.AnswerType == AnswerType.DoNotPerformTask )
						doNotPerformAnswers.Add( answer );
					else
						answerList.Add( answer );

				if ( answerList.Count > 0 )
				{
					sb.Append( "<div class=\"AnswerDetailWithBackFont\"><h2>Checked Items</h2></div>" );
					foreach ( Answer answer in answerList )
						ProcessAnswer( sb, answer );
				}
				if ( doNotPerformAnswers.Count > 0 )
				{
					sb.Append( "<div class=\"AnswerDetailWithBackFont\"><h2>Checked \"Do Not\" Items<br /><span style=\"color:black;font-weight:normal\">(These items could be on the checklist and do not affect your grade)</span></h2></div>" );
					foreach ( Answer answer in doNotPerformAnswers )
						ProcessAnswer( sb, answer );
				}
				if ( unnecessaryAnswers.Count > 0 )
				{
					sb.Append( "<div class=\"AnswerDetailWithBackFont\"><h2>Unnecessary Steps</h2></div>" );
					foreach ( Answer answer in unnecessaryAnswers )
						ProcessAnswer( sb, answer );
				}
				sb.Append( "</div>" );
			}

			// If there is an explanation, put it right here (before the extra data)
			if ( resource is SimulationResource && ( (SimulationResource)resource ).Explanation.Length > 0 )
			{
				string explanation = ( (SimulationResource)resource ).Explanation;
				// Keeps only the inner HTML of the body element, or of the html element when there
				// is no body. If neither is found, the explanation is used whole.
				if ( !BETWEEN( ref explanation, "body" ) )
					BETWEEN( ref explanation, "html" );
				sb.Append( "<div class=\"ExplanationBar\">Skills Explanation as Written by ValroDex" );
				sb.Append( "<div class=\"ExplanationInfo\">" + TranslateContentUrls( context, explanation ) + "</div>" );
			}

			// Now write any extra data that we have
			foreach ( string tag in sectionValues.Keys )
			{
				string data = (string)sectionValues[ tag ];
				// The correct-answer section is dropped when the resource does not support correct
				// answers, and any other section is dropped when empty. Sections come out in the
				// Hashtable's enumeration order, not the order in which they were added.
				if ( string.Compare( tag, "simhosting.viewer.sim.correctanswer", true ) == 0 && !resource.CorrectAnswerSupported )
				{ }
				else if ( !string.IsNullOrEmpty( data ) )
				{
					sb.Append( "<div class=\"ResponseFeedback\">" + tag + "</div>" );
					sb.Append( "<div class=\"DetailedDescription\">" + data + "</div>" );
				}
			}

			// add the score
			if ( response.Results.Answers.Count > 0 )
			{
				sb.Append( "<div class=\"ScoreFeedback\">" );
				sb.Append( "Checked Skills: " + response.Results.ActualScore +
					" of " + response.Results.PossibleScore + "</div>" );
			}

			// add the time
			sb.Append( "<div class=\"ScoreFeedback\">Duration: " + FormatTextIntervalInSeconds( response.Results.Time ) + "</div>" );
			
			sb.Append( "</div>" );

			sb.Append( "</div>" );

			string html = sb.ToString();

			// Make relevant links absolute
			string pathToUse = context.PackagePath;
			// The trailing backslash makes the inserted prefix join each relative URL as a folder
			// path.
			if ( !pathToUse.EndsWith( @"\" ) )
				pathToUse += @"\";

			html = MakeRelativeUrlsAbsolute( pathToUse, html, @"src" );
			html = MakeRelativeUrlsAbsolute( pathToUse, html, @"href" );

			return html;
		}

		#endregion

		#region Helper Functions

		private static string MakeRelativeUrlsAbsolute( string basePath, string data, string piece )
		{
			MatchCollection matches = Regex.Matches(
				data,
				piece + @"=""(.*?)""", // Not exactly robust, but sufficient for our needs
				RegexOptions.IgnoreCase | RegexOptions.Singleline );

			// Walks the matches from last to first so that each insertion leaves the recorded
			// indexes of earlier matches valid.
			for ( int i = matches.Count - 1; i >= 0; i-- )
			{
				Match match = matches[ i ];
				string url = match.Groups[ 1 ].Value;

				if ( !Path.IsPathRooted( url ) && !url.StartsWith( "//" ) && !url.ToLower().StartsWith( "http://" ) )
					data = data.Insert( match.Groups[ 1 ].Index, basePath );
			}

			return data;
		}

		/// <summary>
		/// Replaces each content-page marker with the full text of the file it names under the
		/// package path, after turning forward slashes into backslashes. Markers whose file does
		/// not exist are left as they are.
		/// </summary>
		private static string TranslateContentUrls( Context context, string data )
		{
			MatchCollection matches = m_regexContentPage.Matches( data );

			// Runs backwards for the same reason as MakeRelativeUrlsAbsolute: replacing a later
			// match does not move earlier ones.
			for ( int i = matches.Count - 1; i > -1; i-- )
			{
				Match currentMatch = matches[ i ];
				string filename = Path.Combine( context.PackagePath, currentMatch.Groups[ 1 ].Value.Replace( '/', '\\' ) );
				if (File.Exists(filename))
				{
					using (StreamReader reader = new StreamReader(filename))
					{
						data = data.Remove(currentMatch.Index, currentMatch.Length).Insert(currentMatch.Index, reader.ReadToEnd());
					}
				}
			}

			return data;
		}

		/// <summary>
		/// Narrows html to the text between the first opening tag of tagName and the first closing
		/// tag, matched without regard to case, and returns true. When it returns false, html is
		/// untouched. For example, "&lt;html&gt;&lt;body&gt;Hi&lt;/body&gt;&lt;/html&gt;" with
		/// "body" gives s = 12 and e = 13, so html becomes "Hi".
		/// </summary>
		private static bool BETWEEN( ref string html, string tagName )
		{
			string htmlLower = html.ToLower();
			int s = htmlLower.IndexOf( "<" + tagName );
			if ( s > -1 )
			{
				s = htmlLower.IndexOf( '>', s ) + 1;
				int e = htmlLower.IndexOf( "</" + tagName ) - 1;
				if ( s > -1 && e > -1 )
				{
					html = html.Substring( s, e - s + 1 );
					return true;
				}
			}
			return false;
		}

		#endregion
	}
}
