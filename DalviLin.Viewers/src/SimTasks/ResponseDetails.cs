/*
 * Converts between a resource's task tree and a compact string holding one character per task plus
 * one per reported item. ExtractResponseDetails walks a response's answers alongside the
 * resource's tasks and writes a result flag for each. BuildViewerResponseFromDetails reads such a
 * string back into answers and scores for the same tasks. Both flatten each task's items
 * depth-first with FlattenTaskItems and pick reported items by subtitle and reportAllSubtasks, so
 * both must be given the same resource and flag.
 */
using System;
using System.Collections.Generic;
using ValroDex.Resources;

namespace DalviLin.Viewers.SimTasks
{
	public static class ResponseDetails
	{
		/// <summary>
		/// Answers must follow task order; a task whose description does not start the current
		/// answer's Details gets 1 plus placeholders. E.g. with items subtitled x and y, correct
		/// credit and Details T\r\n1y, the result is 1+1: the credit flag, + for the unmatched x,
		/// then the y line's leading 1.
		/// </summary>
		public static string ExtractResponseDetails( bool reportAllSubtasks, ITasksResource r, ViewerResponse vr )
		{
			string ret = "";

			if( r.Tasks.Length > 0 )
			{
				int taskIndex = 0;

				foreach( Answer answer in vr.Results.Answers )
				{
					Task task = r.Tasks[ taskIndex ];

					while( !answer.Details.StartsWith( task.Description ) )
					{
						ret += "1" + ExtractTaskDetails( reportAllSubtasks, r.Tasks[ taskIndex ] );

						taskIndex++;
						task = r.Tasks[ taskIndex ];
					}

					// Unnecessary tasks store the inverse, so correct credit writes 0.
					if( task.Unnecessary )
						ret += answer.Credit == Credit.Correct ? "0" : "1";
					else
						ret += answer.Credit == Credit.Correct ? "1" : "0";

					List< TaskItem > items = new List< TaskItem >();
					FlattenTaskItems( task.TaskItems, items );

					int itemIndex = 0;

					if( items.Count > 0 )
					{
						// Each detail line after the first is a one-character result followed by
						// an item subtitle; the first line is skipped.
						string[] details = answer.Details.Replace( "|", "" ).Split( new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries );
						bool first = true;
						foreach( string detail in details )
						{
							if( first )
								first = false;
							else
							{
								string curItem = detail.Remove( 0, 1 );

								string itemSubTitle = GetTaskItemSubTitle( items[ itemIndex ] );
								while( curItem != itemSubTitle )
								{
									if( !String.IsNullOrEmpty( itemSubTitle ) )
										ret += "+";
									else if( reportAllSubtasks )
										ret += "*";
									itemIndex++;

									itemSubTitle = GetTaskItemSubTitle( items[ itemIndex ] );
								}

								ret += detail[ 0 ];

								itemIndex++;
							}
						}

						// Items after the last matched line get placeholders: + when they have a
						// subtitle, and * otherwise but only when reportAllSubtasks is set.
						for( ; itemIndex<items.Count; itemIndex++ )
						{
							string itemSubTitle = GetTaskItemSubTitle( items[ itemIndex ] );
							if( !String.IsNullOrEmpty( itemSubTitle ) )
								ret += "+";
							else if( reportAllSubtasks )
								ret += "*";
						}
					}

					taskIndex++;
				}

				for( ; taskIndex < r.Tasks.Length; taskIndex++ )
				{
					ret += "1" + ExtractTaskDetails( reportAllSubtasks, r.Tasks[ taskIndex ] );
				}
			}

			// An empty result, such as for a resource without tasks, is returned as null.
			return ret.Length > 0 ? ret : null;
		}

		private static string ExtractTaskDetails( bool reportAllSubtasks, Task t )
		{
			string ret = string.Empty;

			int idx = 0;

			List< TaskItem > items = new List< TaskItem >();
			FlattenTaskItems( t.TaskItems, items );

			while( idx < items.Count )
			{
				string itemSubTitle = GetTaskItemSubTitle( items[ idx ] );
				if( !String.IsNullOrEmpty( itemSubTitle ) )
					ret += "+";
				else if( reportAllSubtasks )
					ret += "*";
				idx++;
			}

			return ret;
		}

		/// <summary>
		/// Depth-first, so each group comes directly before its own items; both directions index
		/// items in this order.
		/// </summary>
		private static void FlattenTaskItems( IEnumerable< TaskItem > src, ICollection< TaskItem > dst )
		{
			foreach( TaskItem item in src )
			{
				dst.Add( item );
				if( item is TaskGroup )
					FlattenTaskItems( ( (TaskGroup)item ).TaskItems, dst );
			}
		}

		/// <summary>
		/// Any item that is not a TaskGroup is cast to EvalItem.
		/// </summary>
		private static string GetTaskItemSubTitle( TaskItem item )
		{
			if( item is TaskGroup )
				return ( (TaskGroup)item ).SubTitle;
			else
				return ( (EvalItem)item ).SubTitle;
		}

		/// <summary>
		/// Consumes one character per task, then one per item that has a subtitle, or per item when
		/// reportAllSubtasks is set. E.g. a positive task T with one item subtitled A and the
		/// string 1+ yields an answer whose Details are T\r\n+A.
		/// </summary>
		public static void BuildViewerResponseFromDetails( ITasksResource res, ViewerResponse resp, string details, bool reportAllSubtasks )
		{
			int i = 0;
			foreach( Task task in res.Tasks )
			{
				AnswerType answerType = AnswerType.Positive;
				if( !task.Positive )
					answerType = AnswerType.Negative;
				else if( task.Unnecessary )
					answerType = AnswerType.NotApplicable;

				Answer answer = null;
				if( task.Unnecessary )
				{
					// Unnecessary tasks get an answer only for 0, the flag the extractor writes
					// for correct credit, and leave both scores unchanged.
					if( details[ i ] == '0' )
						answer = new Answer( Guid.Empty.ToString(), 0, 0, true, answerType );
				}
				else
				{
					// Negative tasks are recorded only on 0, positive ones always; each recorded
					// answer adds one possible point.
					if( task.Positive || details[ i ] == '0' )
					{
						answer = new Answer( Guid.Empty.ToString(), details[ i ] == '1' ? 1 : 0, 1, details[ i ] == '1', answerType );
						if( answer.Credit == Credit.Correct )
							resp.Results.ActualScore++;
						resp.Results.PossibleScore++;
					}
				}

				if( answer != null )
				{
					// The current answer count equals the index this answer takes when it is added
					// below.
					answer.Id = resp.Results.Answers.Count.ToString();
					answer.Details = task.Description;
				}

				// Characters of items are still consumed when no answer is made, which keeps later
				// tasks aligned with the string.
				i++;

				List< TaskItem > items = new List< TaskItem >();
				FlattenTaskItems( task.TaskItems, items );
				foreach( TaskItem item in items )
				{
					string subTitle = GetTaskItemSubTitle( item );
					if( !string.IsNullOrEmpty( subTitle ) || reportAllSubtasks )
					{
						if( answer != null )
							answer.Details += "\r\n" + details[ i ] + subTitle;
						i++;
					}
				}

				if( answer != null )
					resp.Results.Answers.Add( answer );
			}
		}
	}
}
