/*
 * Reads an exam database and turns its question leaves into a flat list of exam items, keeping the
 * objectives leaf for later lookups. Each OpenDB overload stores the file name and the database,
 * then calls LoadQuestions on the top-level leaves. LoadQuestions fills LoadedItems, which
 * ExamItems exposes, and sets ObjectivesLeaf, which FindObjective searches.
 */
using System;
using System.Collections.Generic;

using DalviLin.Legacy.TreeData;

namespace DalviLin.ExamEngine
	{
	public abstract class ExamBase
		{
		internal string SourceFile;
		internal readonly List<ExamItem> LoadedItems = new List<ExamItem>();
		internal ExamDBLeaf ObjectivesLeaf;
		internal ExamDB ExamDatabase;

		protected ExamBase()
			{
			}

		protected void OpenDB(string fileName)
			{
			SourceFile = fileName;
			// The database is opened from the file with writable set to false.
			ExamDatabase = new ExamDB(fileName, false);
			LoadQuestions(ExamDatabase.Items);
			}

		protected void OpenDB( string fileName, ExamDB examDB )
			{
			SourceFile = fileName;
			ExamDatabase = examDB;
			LoadQuestions( ExamDatabase.Items );
			}

		public ExamDB ExamDB
			{
			get { return ExamDatabase; }
			}

			public string FileName
			{
			get { return SourceFile; }
			}

		/// <summary>
		/// Both outputs stay empty if there is no objectives leaf or no matching ID. The loop does
		/// not stop at the first hit, so if IDs repeat, the last match wins.
		/// </summary>
		public void FindObjective(int objectiveID, out string header, out string objective)
			{
			header = String.Empty;
			objective = String.Empty;
			if (ObjectivesLeaf != null)
				{
				foreach (ExamDBLeaf l in ObjectivesLeaf.Items)
					{
					foreach (ExamDBLeaf l2 in l.Items)
						{
						if (l2.ID == objectiveID)
							{
							header = l.Header.Description;
							objective = l2.Objective.Description;
							}
						}
					}
				}
			}

		/// <summary>
		/// Only Objectives and Questions leaves at the top level are used, and other record types
		/// are skipped. LoadedItems is never cleared, so a second call appends to the items already
		/// loaded.
		/// </summary>
		protected void LoadQuestions(ExamDBLeaves leaves)
			{
			foreach (ExamDBLeaf l in leaves)
				{
				switch (l.RecordType)
					{
					case ExamDBLeaf.RecordTypes.Objectives:
						// If several objectives leaves exist, the last one is kept.
						ObjectivesLeaf = l;
						break;

					case ExamDBLeaf.RecordTypes.Questions:
						foreach (ExamDBLeaf l2 in l.Items)
							{
							switch (l2.RecordType)
								{
								// Version 1 and version 2 case studies both become CaseStudy,
								// which keeps whichever record matches the type.
								case ExamDBLeaf.RecordTypes.CaseStudy: //Version 1 Case Study
								case ExamDBLeaf.RecordTypes.CaseStudy2: //Version 2 Case Study
									LoadedItems.Add(new CaseStudy(l2));
									break;

								case ExamDBLeaf.RecordTypes.Question:
									LoadedItems.Add(new Question(this, l2));
									break;
								}
							}
						break;
					}
				}
			}

		public List<ExamItem> ExamItems
			{
			get { return LoadedItems; }
			}
		}
	}
