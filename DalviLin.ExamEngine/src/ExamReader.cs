/*
 * Opens the top-level exam database and walks its leaves, building an ExamFile for each exam-file
 * leaf that has children. Along the way it records the properties record it meets. Properties
 * leaves are descended recursively, so exam files nested beneath them are found too. Call Open
 * before reading the lists or Properties. Close disposes each loaded file's database and the
 * reader's own, then resets the state.
 */
using System;
using System.Collections.Generic;

namespace DalviLin.ExamEngine
{
    public class ExamReader : ExamBase
    {
        private readonly String _fileName;
        internal readonly List<ExamFile> LoadedFiles = new List<ExamFile>();
        internal readonly List<ExamItem> LocalQuestionList = new List<ExamItem>();
        internal ExamDBLeaf.PropertiesRecord CurrentProperties;

        public ExamReader(string fileName)
        {
            _fileName = fileName;
        }

        public void Close()
        {
            foreach (var examFile in ExamFiles)
                examFile.ExamDB.Dispose();

            // ExamFiles returns the LoadedFiles list itself, so this empties the loaded files.
            ExamFiles.Clear();
            ExamDB.Dispose();
            CurrentProperties = null;
            LocalQuestionList.Clear();
        }

        public List<ExamFile> ExamFiles => LoadedFiles;
        public List<ExamItem> LocalQuestions => LocalQuestionList;

        public void Open()
        {
            OpenDB(_fileName);
            GetLeaves(ExamDB.Items);
        }

        public ExamDBLeaf.PropertiesRecord Properties => CurrentProperties;

        private void GetLeaves(ExamDBLeaves examLeaves)
        {
            foreach (ExamDBLeaf leaf in examLeaves)
                switch (leaf.RecordType)
                {
                    case ExamDBLeaf.RecordTypes.ExamFile:
                        // Exam-file leaves with no children are skipped and get no ExamFile.
                        if (leaf.Items.Count > 0)
                            LoadedFiles.Add(new ExamFile(this, leaf));
                        break;
                    case ExamDBLeaf.RecordTypes.Properties:
                        // A later properties leaf overwrites an earlier one, so the last one
                        // visited wins.
                        CurrentProperties = leaf.Properties;
                        GetLeaves(leaf.Items);
                        break;
                }
        }
    }
}
