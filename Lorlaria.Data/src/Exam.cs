using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using DalviLin.ExamEngine;
using XSimDb;

namespace Lorlaria.Data
{
    /// <summary>
    /// An exam file: one database holding the settings (as NamedValue records), the question groups,
    /// the questions with their elements, and the references that put questions, local or linked
    /// from other exam files, into groups. The objectives are kept in their own file beside it.
    /// </summary>
    public class Exam : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Hands a file that an exam links to, named relative to that exam's folder, to the callback;
        /// a missing file gives a null stream, and so an empty exam.
        /// </summary>
        public static LoadReferencedFileHandler LoadReferencedFile = LoadReferencedFileFromDisk;

        private static Exam _current;
        /// <summary>
        /// Every exam open in this program, so that a database leads back to its file and a linked
        /// file is loaded once.
        /// </summary>
        private static readonly List<Exam> _openExams = new List<Exam>();
        private static readonly List<string> _lockFilenames = new List<string>();

        private readonly string _filename;
        private readonly SimDb _db;
        private readonly ObservableCollection<QuestionGroup> _questionGroups = new ObservableCollection<QuestionGroup>();
        /// <summary>
        /// Exams this one loaded for its linked questions; they close with it.
        /// </summary>
        private readonly List<Exam> _linkedExams = new List<Exam>();
        private Objectives _objectives;
        private QuestionGroup _questionGroupForNewQuestions;
        private bool _needSave;
        private bool _debugMode;
        private string _filter;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A null stream gives an empty exam. The stream is closed before the constructor returns.
        /// </summary>
        private Exam(string filename, Stream stream, bool scrambleStrings)
        {
            _filename = filename;
            _db = stream != null ? new SimDb(stream, false, scrambleStrings) : new SimDb(scrambleStrings);
            foreach (QuestionGroup group in _db.LoadByType(typeof(QuestionGroup)).Cast<QuestionGroup>().OrderBy(g => g.GroupIndex))
                _questionGroups.Add(group);
            lock (_openExams)
                _openExams.Add(this);
        }

        /// <summary>
        /// A missing file gives an empty exam, which Flush creates. Strings of a scrambled file stay
        /// scrambled when it is written back.
        /// </summary>
        public static Exam Load(string filename, bool scrambleStrings)
        {
            return new Exam(filename, File.Exists(filename) ? new FileStream(filename, FileMode.Open, FileAccess.Read) : null, scrambleStrings);
        }

        /// <summary>
        /// Reads a question text file into a new exam, which Flush writes beside the text file with
        /// the extension ".exam".
        /// </summary>
        public static Exam ImportQuestionsFromTextFile(string filename)
        {
            Exam exam = new Exam(Path.ChangeExtension(filename, ".exam"), null, false);
            TextQuestionsImporter.Import(exam, filename);
            return exam;
        }

        /// <summary>
        /// Reads a legacy exam through DalviLin.ExamEngine into a new exam, which Flush writes beside
        /// it with the extension ".exam": a group for each exam file it lists, or for its own
        /// questions when it lists none. Case studies, whose questions the reader does not read, and
        /// question types with no class here are left out.
        /// </summary>
        public static Exam ImportLegacyExam(string filename)
        {
            ExamReader reader = new ExamReader(filename);
            reader.Open();
            Exam exam = new Exam(Path.ChangeExtension(filename, ".exam"), null, false);
            try
            {
                foreach (ExamBase source in reader.ExamFiles.Count > 0 ? reader.ExamFiles.ToArray<ExamBase>() : new ExamBase[] { reader })
                {
                    QuestionGroup group = exam.AddQuestionGroup(new QuestionGroup { Name = Path.GetFileNameWithoutExtension(source.FileName) });
                    foreach (Question legacy in source.ExamItems.OfType<Question>())
                    {
                        QuestionBase question = ImportLegacyQuestion(legacy);
                        if (question == null)
                            continue;
                        question.Name = legacy.Description;
                        question.Explanation = TextQuestionsImporter.TextToFlow(legacy.Explanation);
                        question.References = TextQuestionsImporter.TextToFlow(legacy.Reference);
                        question._importObjectiveHeader = legacy.ObjectiveHeader;
                        question._importObjective = legacy.Objective;
                        exam.SaveQuestion(question);
                        // The legacy statuses Available, Include and Exclude are the usages AsNeeded,
                        // Always and Never, in that order.
                        QuestionReference reference = new QuestionReference { QuestionId = question.ID, Weight = legacy.QuestionRecord.Weight, Usage = (QuestionUsage)legacy.Status, Owner = group };
                        exam.SaveQuestionReference(reference);
                        group.Questions.Add(reference);
                    }
                    exam.SaveQuestionGroup(group);
                }
            }
            finally
            {
                reader.Close();
            }
            return exam;
        }

        /// <summary>
        /// The question of that type built from its controls, in their order, or null for a type
        /// with no class here.
        /// </summary>
        static QuestionBase ImportLegacyQuestion(Question legacy)
        {
            List<ExamDBLeaf> leaves = LegacyLeaves(legacy.Items).ToList();
            switch (legacy.QuestionType)
            {
                case ExamDB.QuestionTypeValues.MultipleChoice: return ImportLegacyElements(new MultiChoiceQuestion(), leaves);
                case ExamDB.QuestionTypeValues.FIB: return ImportLegacyElements(new FillInBlankQuestion(), leaves);
                case ExamDB.QuestionTypeValues.DragandDrop: return ImportLegacyElements(new DragDropQuestion(), leaves);
                case ExamDB.QuestionTypeValues.Simulation:
                    // A simulation's labels are its instructions.
                    ExamDBLeaf simulation = leaves.FirstOrDefault(l => l.RecordType == ExamDBLeaf.RecordTypes.cSimulation);
                    return new SimQuestion
                    {
                        SimFile = simulation != null ? simulation.cSimulation.Simulation : null,
                        Instructions = TextQuestionsImporter.TextToFlow(string.Join("\r", leaves.Where(l => l.RecordType == ExamDBLeaf.RecordTypes.cLabel).Select(l => l.cLabel.Text)))
                    };
            }
            return null;
        }

        /// <summary>
        /// Labels, choices, blanks, drag zones and drop zones become the question's elements.
        /// </summary>
        static QuestionBase ImportLegacyElements(QuestionBase question, List<ExamDBLeaf> leaves)
        {
            // A drop zone names the drag zone that belongs in it by leaf id.
            Dictionary<int, DragElement> dragElements = leaves.Where(l => l.RecordType == ExamDBLeaf.RecordTypes.cDragZone)
                .ToDictionary(l => l.ID, l => new DragElement { Text = TextQuestionsImporter.TextToFlow(l.cDragZone.Text), Owner = question });
            foreach (ExamDBLeaf leaf in leaves)
                switch (leaf.RecordType)
                {
                    case ExamDBLeaf.RecordTypes.cLabel:
                        question.Elements.Add(new TextElement { Text = TextQuestionsImporter.TextToFlow(leaf.cLabel.Text), Owner = question });
                        break;
                    case ExamDBLeaf.RecordTypes.cMCItem:
                        question.Elements.Add(new TextChoiceElement { Text = TextQuestionsImporter.TextToFlow(leaf.cMCItem.Text), Selected = leaf.cMCItem.Checked, Owner = question });
                        break;
                    case ExamDBLeaf.RecordTypes.cEdit:
                        question.Elements.Add(new FillBlankElement { Answer = leaf.cEdit.Text, Owner = question });
                        break;
                    case ExamDBLeaf.RecordTypes.cDragZone:
                        question.Elements.Add(dragElements[leaf.ID]);
                        break;
                    case ExamDBLeaf.RecordTypes.cDropZone:
                        DragElement dragElement;
                        dragElements.TryGetValue(leaf.cDropZone.DragZone.LeafId, out dragElement);
                        question.Elements.Add(new DropElement { CorrectElement = dragElement, Owner = question });
                        break;
                    case ExamDBLeaf.RecordTypes.cMC:
                        if (question is MultiChoiceQuestion)
                        {
                            ((MultiChoiceQuestion)question).MultiAnswer = leaf.cMC.MultipleChoiceType == ExamDB.MultipleChoiceTypeValues.Multiple;
                            ((MultiChoiceQuestion)question).RandomizeAnswers = leaf.cMC.Randomize;
                        }
                        break;
                }
            return question;
        }

        /// <summary>
        /// The leaves in order, each followed by its own.
        /// </summary>
        static IEnumerable<ExamDBLeaf> LegacyLeaves(ExamDBLeaves leaves)
        {
            foreach (ExamDBLeaf leaf in leaves)
            {
                yield return leaf;
                foreach (ExamDBLeaf child in LegacyLeaves(leaf.Items))
                    yield return child;
            }
        }

        public static Exam Current
        {
            get { return _current; }
            set { _current = value; }
        }

        #region Files

        public string Filename
        {
            get { return _filename; }
        }

        public SimDb Database
        {
            get { return _db; }
        }

        public bool NeedSave
        {
            get { return _needSave; }
            set
            {
                if (_needSave == value)
                    return;
                _needSave = value;
                DoPropertyChanged("NeedSave");
            }
        }

        /// <summary>
        /// Writes the exam and its objectives, and the linked files whose questions were edited here
        /// when this program holds their lock.
        /// </summary>
        public void Flush()
        {
            using (FileStream fileStream = new FileStream(_filename, FileMode.Create))
                _db.SaveDb(fileStream);
            if (_objectives != null)
                _objectives.Flush();
            foreach (Exam exam in _linkedExams)
                if (exam.NeedSave && _lockFilenames.Contains(LockFilename(exam._filename)))
                    exam.Flush();
            NeedSave = false;
        }

        public void Dispose()
        {
            foreach (Exam exam in _linkedExams)
                exam.Dispose();
            lock (_openExams)
                _openExams.Remove(this);
            if (_objectives != null)
                _objectives.Dispose();
            _db.Dispose();
        }

        /// <summary>
        /// The file of the open exam that holds the database, or null.
        /// </summary>
        public static string GetPathFromDB(SimDb database)
        {
            Exam exam = FromDatabase(database);
            return exam != null ? exam.Filename : null;
        }

        internal static Exam FromDatabase(SimDb database)
        {
            lock (_openExams)
                return _openExams.FirstOrDefault(e => e._db == database);
        }

        static Exam FindOpenExam(string filename)
        {
            lock (_openExams)
                return _openExams.FirstOrDefault(e => string.Compare(Path.GetFullPath(e._filename), Path.GetFullPath(filename), StringComparison.OrdinalIgnoreCase) == 0);
        }

        /// <summary>
        /// A name relative to this exam's folder resolves against it; a rooted one stays as it is.
        /// </summary>
        string ExpandPath(string filename)
        {
            return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(_filename)), filename);
        }

        string RelativePath(string filename)
        {
            Uri relative = new Uri(Path.GetFullPath(_filename)).MakeRelativeUri(new Uri(Path.GetFullPath(filename)));
            return relative.IsAbsoluteUri ? Path.GetFullPath(filename) : Uri.UnescapeDataString(relative.ToString()).Replace('/', Path.DirectorySeparatorChar);
        }

        static void LoadReferencedFileFromDisk(Exam referencedByExam, string filename, ApplyStreamCallback applyStreamCallback)
        {
            string path = referencedByExam.ExpandPath(filename);
            applyStreamCallback(path, File.Exists(path) ? new FileStream(path, FileMode.Open, FileAccess.Read) : null);
        }

        /// <summary>
        /// Hands the linked exam to the callback: the open one for that file, or one loaded through
        /// LoadReferencedFile.
        /// </summary>
        internal static void LoadReferencedExam(Exam referencedByExam, string filename, LoadingExamCompleted loadingExamCompleted)
        {
            Exam open = FindOpenExam(referencedByExam.ExpandPath(filename));
            if (open != null)
                loadingExamCompleted(open);
            else
                LoadReferencedFile(referencedByExam, filename, delegate(string path, Stream stream)
                {
                    Exam exam = new Exam(path, stream, false);
                    referencedByExam._linkedExams.Add(exam);
                    loadingExamCompleted(exam);
                });
        }

        static string LockFilename(string filename)
        {
            return Path.GetFullPath(filename) + ".lock";
        }

        /// <summary>
        /// Takes the lock on an exam file for the user named in modifiedBy, and writes the file if it
        /// is open here with unsaved changes. When another user holds the lock it returns false and
        /// sets modifiedBy to that user.
        /// </summary>
        public static bool Lock(string filename, ref string modifiedBy)
        {
            string lockFilename = LockFilename(filename);
            if (!_lockFilenames.Contains(lockFilename) && File.Exists(lockFilename))
            {
                string holder = File.ReadAllText(lockFilename);
                if (holder != modifiedBy)
                {
                    modifiedBy = holder;
                    return false;
                }
            }
            File.WriteAllText(lockFilename, modifiedBy);
            if (!_lockFilenames.Contains(lockFilename))
                _lockFilenames.Add(lockFilename);
            Exam exam = FindOpenExam(filename);
            if (exam != null && exam.NeedSave)
                exam.Flush();
            return true;
        }

        public static void UnlockAll()
        {
            foreach (string lockFilename in _lockFilenames)
                File.Delete(lockFilename);
            _lockFilenames.Clear();
        }

        #endregion

        #region Settings

        static NamedValue FindValue(SimDb database, string name)
        {
            return database.LoadByType(typeof(NamedValue)).Cast<NamedValue>().FirstOrDefault(v => v.Name == name);
        }

        /// <summary>
        /// The stored setting, or the type's default when it was never set.
        /// </summary>
        T GetValue<T>(string name)
        {
            NamedValue value = FindValue(_db, name);
            if (value == null || value.Value == null)
                return default(T);
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)(type.IsEnum ? Enum.Parse(type, value.Value) : Convert.ChangeType(value.Value, type, CultureInfo.InvariantCulture));
        }

        void SetValue(string name, object value)
        {
            NamedValue namedValue = FindValue(_db, name) ?? new NamedValue { Name = name };
            namedValue.Value = value != null ? Convert.ToString(value, CultureInfo.InvariantCulture) : null;
            _db.Save(namedValue);
            NeedSave = true;
            DoPropertyChanged(name);
        }

        /// <summary>
        /// The edit password stored in the database, or null.
        /// </summary>
        public static string ExtractPassword(SimDb database)
        {
            NamedValue password = FindValue(database, "Password");
            return password != null ? password.Value : null;
        }

        public string Title
        {
            get { return GetValue<string>("Title"); }
            set { SetValue("Title", value); }
        }

        /// <summary>
        /// FlowDocument XAML shown before the exam starts.
        /// </summary>
        public string CustomIntroduction
        {
            get { return GetValue<string>("CustomIntroduction"); }
            set { SetValue("CustomIntroduction", value); }
        }

        public string CustomCompletionMessage
        {
            get { return GetValue<string>("CustomCompletionMessage"); }
            set { SetValue("CustomCompletionMessage", value); }
        }

        public string Password
        {
            get { return GetValue<string>("Password"); }
            set { SetValue("Password", value); }
        }

        public string ImportPassword
        {
            get { return GetValue<string>("ImportPassword"); }
            set { SetValue("ImportPassword", value); }
        }

        public ExamType ExamType
        {
            get { return GetValue<ExamType>("ExamType"); }
            set { SetValue("ExamType", value); }
        }

        public ScoreMethod ScoreMethod
        {
            get { return GetValue<ScoreMethod>("ScoreMethod"); }
            set { SetValue("ScoreMethod", value); }
        }

        public double? PassingScore
        {
            get { return GetValue<double?>("PassingScore"); }
            set { SetValue("PassingScore", value); }
        }

        /// <summary>
        /// In minutes.
        /// </summary>
        public int? TimeLimit
        {
            get { return GetValue<int?>("TimeLimit"); }
            set { SetValue("TimeLimit", value); }
        }

        public int? FixedQuestionCount
        {
            get { return GetValue<int?>("FixedQuestionCount"); }
            set { SetValue("FixedQuestionCount", value); }
        }

        public bool AllowReview
        {
            get { return GetValue<bool>("AllowReview"); }
            set { SetValue("AllowReview", value); }
        }

        public bool HideReferences
        {
            get { return GetValue<bool>("HideReferences"); }
            set { SetValue("HideReferences", value); }
        }

        public bool ScoreReport
        {
            get { return GetValue<bool>("ScoreReport"); }
            set { SetValue("ScoreReport", value); }
        }

        public bool RandomizeQuestions
        {
            get { return GetValue<bool>("RandomizeQuestions"); }
            set { SetValue("RandomizeQuestions", value); }
        }

        /// <summary>
        /// Set by the player for a trial run; never stored.
        /// </summary>
        public bool DebugMode
        {
            get { return _debugMode; }
            set { _debugMode = value; }
        }

        public Objectives Objectives
        {
            get
            {
                if (_objectives == null)
                    _objectives = new Objectives(Path.ChangeExtension(_filename, ".objectives"));
                return _objectives;
            }
        }

        void DoPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Groups

        /// <summary>
        /// In GroupIndex order.
        /// </summary>
        public ObservableCollection<QuestionGroup> QuestionGroups
        {
            get { return _questionGroups; }
        }

        /// <summary>
        /// Without a chosen group, new questions go to the first group, or to a default group made
        /// for them.
        /// </summary>
        public QuestionGroup QuestionGroupForNewQuestions
        {
            get
            {
                if (_questionGroupForNewQuestions == null)
                    _questionGroupForNewQuestions = _questionGroups.FirstOrDefault() ?? AddQuestionGroup(new QuestionGroup { IsDefault = true });
                return _questionGroupForNewQuestions;
            }
            set { _questionGroupForNewQuestions = value; }
        }

        public QuestionGroup AddQuestionGroup()
        {
            return AddQuestionGroup(new QuestionGroup { Name = "New Group" });
        }

        QuestionGroup AddQuestionGroup(QuestionGroup group)
        {
            group.GroupIndex = _questionGroups.Count;
            SaveQuestionGroup(group);
            return group;
        }

        public void SaveQuestionGroup(QuestionGroup group)
        {
            _db.Save(group);
            if (!_questionGroups.Contains(group))
                _questionGroups.Add(group);
            NeedSave = true;
        }

        /// <summary>
        /// The group's references move to moveTo; without one they are deleted, with the questions
        /// this exam holds itself.
        /// </summary>
        public void DeleteQuestionGroup(QuestionGroup group, QuestionGroup moveTo)
        {
            foreach (QuestionReference reference in group.Questions.ToArray())
            {
                if (moveTo != null)
                {
                    moveTo.Questions.Add(reference);
                    reference.Owner = moveTo;
                    _db.Save(reference);
                }
                else
                {
                    QuestionBase question = reference.File == null ? reference.Question : null;
                    if (question != null)
                        DeleteQuestion(question);
                    _db.Delete(reference);
                }
            }
            if (moveTo != null)
                _db.Save(moveTo);
            _questionGroups.Remove(group);
            _db.Delete(group);
            if (_questionGroupForNewQuestions == group)
                _questionGroupForNewQuestions = null;
            RenumberQuestionGroups();
        }

        /// <summary>
        /// Moves group1 to the place of group2.
        /// </summary>
        public void ReorderQuestionGroups(QuestionGroup group1, QuestionGroup group2)
        {
            _questionGroups.Move(_questionGroups.IndexOf(group1), _questionGroups.IndexOf(group2));
            RenumberQuestionGroups();
        }

        void RenumberQuestionGroups()
        {
            for (int i = 0; i < _questionGroups.Count; i++)
                _questionGroups[i].GroupIndex = i;
            NeedSave = true;
        }

        #endregion

        #region Questions

        /// <summary>
        /// The question with that ID in this exam's database, or null.
        /// </summary>
        public QuestionBase LoadQuestion(Guid id)
        {
            return _db.LoadByIndexedField(typeof(QuestionBase), "_id", id).OfType<QuestionBase>().FirstOrDefault();
        }

        public QuestionBase LoadQuestionByName(string name)
        {
            return _db.LoadByIndexedField(typeof(QuestionBase), "_name", name).OfType<QuestionBase>().FirstOrDefault();
        }

        /// <summary>
        /// Saves the question with the elements it owns.
        /// </summary>
        public void SaveQuestion(QuestionBase question)
        {
            _db.Save(question, RecurseStyle.OwnedObjects);
            NeedSave = true;
        }

        public void DeleteQuestion(QuestionBase question)
        {
            _db.Delete(question);
            NeedSave = true;
        }

        /// <summary>
        /// The new question has taken over the old one's ID and owner; a linked question is replaced
        /// in the exam it comes from.
        /// </summary>
        public void ReplaceQuestion(QuestionBase oldQuestion, QuestionBase newQuestion)
        {
            Exam exam = FromDatabase(oldQuestion.Database) ?? this;
            // References owned by the old question go over to the new one rather than being deleted with it.
            foreach (QuestionReference reference in exam._db.LoadByOwner(oldQuestion).OfType<QuestionReference>().ToArray())
                reference.Owner = newQuestion;
            exam._db.Delete(oldQuestion);
            exam.SaveQuestion(newQuestion);
            NeedSave = true;
        }

        public void SaveQuestionReference(QuestionReference reference)
        {
            if (reference.File != null)
                _db.Save(reference.File);
            _db.Save(reference);
            NeedSave = true;
        }

        public void DeleteQuestionReference(QuestionReference reference)
        {
            foreach (QuestionGroup group in _questionGroups)
                if (group.Questions.Remove(reference))
                    _db.Save(group);
            _db.Delete(reference);
            NeedSave = true;
        }

        public List<Persistent> FindQuestionReferences(QuestionBase question)
        {
            return _db.LoadByIndexedField(typeof(QuestionReference), "_questionId", question.ID);
        }

        /// <summary>
        /// Moves the reference to that index within its group.
        /// </summary>
        public void ReorderQuestion(QuestionReference reference, int index)
        {
            _questionGroups.First(g => g.Questions.Contains(reference)).Questions.MoveItemToIndex(index, reference);
            NeedSave = true;
        }

        /// <summary>
        /// Adds a copy of the referenced question right after the reference.
        /// </summary>
        public void DuplicateLocalQuestion(QuestionReference reference)
        {
            QuestionGroup group = _questionGroups.First(g => g.Questions.Contains(reference));
            group.Questions.MoveItemToIndex(group.Questions.IndexOf(reference) + 1, AddQuestionCopy(reference, group));
        }

        /// <summary>
        /// Copies the questions of another exam's references into this exam; filename is the file
        /// they were read from.
        /// </summary>
        public void ImportExternalQuestions(string filename, QuestionGroup group, QuestionReference[] references)
        {
            foreach (QuestionReference reference in references)
                AddQuestionCopy(reference, group);
        }

        /// <summary>
        /// Adds references to the questions of another exam file, kept in that file. A reference
        /// that is itself a link leads to the file its question lives in.
        /// </summary>
        public void LinkToExternalQuestions(QuestionGroup group, string filename, QuestionReference[] references)
        {
            foreach (QuestionReference source in references)
            {
                string path = RelativePath(source.File != null ? source.File.Exam.Filename : filename);
                FileReference file = _db.LoadByType(typeof(FileReference)).Cast<FileReference>().FirstOrDefault(f => f.Filename == path) ?? new FileReference { Filename = path };
                QuestionReference reference = new QuestionReference { QuestionId = source.QuestionId, File = file, Usage = source.Usage, Weight = source.Weight, Owner = group };
                SaveQuestionReference(reference);
                group.Questions.Add(reference);
            }
            SaveQuestionGroup(group);
        }

        QuestionReference AddQuestionCopy(QuestionReference source, QuestionGroup group)
        {
            QuestionBase question = CopyQuestion(source.Question);
            // A question read from a legacy exam brings its objective by name.
            if (!string.IsNullOrEmpty(question._importObjective))
                question.ObjectiveId = ImportObjective(question._importObjectiveHeader, question._importObjective).ID;
            SaveQuestion(question);
            QuestionReference reference = new QuestionReference { QuestionId = question.ID, Usage = source.Usage, Weight = source.Weight, Owner = group };
            SaveQuestionReference(reference);
            group.Questions.Add(reference);
            SaveQuestionGroup(group);
            return reference;
        }

        /// <summary>
        /// A copy of the question and its elements under a new ID, in no database yet.
        /// </summary>
        static QuestionBase CopyQuestion(QuestionBase question)
        {
            Dictionary<Persistent, Persistent> copies = new Dictionary<Persistent, Persistent>();
            QuestionBase copy = (QuestionBase)CopyFields(question, copies);
            foreach (ElementBase element in question.Elements)
            {
                ElementBase elementCopy = (ElementBase)CopyFields(element, copies);
                elementCopy.Owner = copy;
                copy.Elements.Add(elementCopy);
            }
            // References between the copied objects (a drop zone's drag item, a sim's instructions) lead to the copies.
            foreach (KeyValuePair<Persistent, Persistent> pair in copies)
                for (Type type = pair.Key.GetType(); type != typeof(Persistent); type = type.BaseType)
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!field.FieldType.IsGenericType || field.FieldType.GetGenericTypeDefinition() != typeof(Reference<>) || field.GetValue(pair.Key) == null)
                            continue;
                        Persistent target = (Persistent)field.FieldType.GetProperty("Value").GetValue(field.GetValue(pair.Key), null);
                        if (target != null && copies.ContainsKey(target))
                            field.SetValue(pair.Value, Activator.CreateInstance(field.FieldType, copies[target]));
                    }
            copy.ID = Guid.NewGuid();
            return copy;
        }

        /// <summary>
        /// The objective of that description under the top-level one named header, each added to
        /// this exam's objectives when it is missing.
        /// </summary>
        Objective ImportObjective(string header, string description)
        {
            Objective top = Objectives.Items.FirstOrDefault(o => o.Description == header) ?? new Objective { Description = header };
            Objective objective = top.Items.FirstOrDefault(o => o.Description == description);
            if (objective == null)
            {
                objective = new Objective { Description = description, Owner = top };
                top.Items.Add(objective);
                Objectives.SaveObjective(objective);
                Objectives.SaveObjective(top);
                Objectives.Reload();
            }
            return objective;
        }

        static Persistent CopyFields(Persistent source, Dictionary<Persistent, Persistent> copies)
        {
            Persistent copy = (Persistent)Activator.CreateInstance(source.GetType());
            source.ShallowFieldCopy(copy);
            copies[source] = copy;
            return copy;
        }

        public string Filter
        {
            get { return _filter; }
            set { _filter = value; }
        }

        /// <summary>
        /// The references of every group whose question name contains Filter, ignoring case.
        /// </summary>
        public IEnumerable<QuestionReference> FilteredQuestions
        {
            get
            {
                return _questionGroups.SelectMany(g => g.Questions).Where(r => r.Question != null && r.Question.Name != null
                    && r.Question.Name.IndexOf(_filter ?? "", StringComparison.OrdinalIgnoreCase) >= 0);
            }
        }

        #endregion

        #region Text

        /// <summary>
        /// Null, empty, or XAML whose text is only whitespace. Other text must be well-formed XML.
        /// </summary>
        public static bool IsEmptyFlowDocument(string flowDocument)
        {
            if (string.IsNullOrEmpty(flowDocument))
                return true;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(flowDocument);
            return string.IsNullOrEmpty(doc.DocumentElement.InnerText.Trim());
        }

        /// <summary>
        /// Writes every question, group by group, each after the name and type lines the text
        /// importer reads.
        /// </summary>
        public void ExportAsText(string filename)
        {
            using (StreamWriter sw = new StreamWriter(filename))
            {
                foreach (QuestionGroup group in _questionGroups)
                    foreach (QuestionReference reference in group.Questions)
                    {
                        QuestionBase question = reference.Question;
                        if (question == null)
                            continue;
                        if (!string.IsNullOrEmpty(question.Name))
                            sw.WriteLine("--Q[q] " + question.Name);
                        sw.WriteLine("--Q-- " + (question is MultiChoiceQuestion ? "MC" : question is DragDropQuestion ? "DR" : question.GetType().Name));
                        question.ExportAsText(sw);
                    }
            }
        }

        #endregion
    }
}
