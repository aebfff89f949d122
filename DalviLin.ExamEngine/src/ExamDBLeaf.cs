/*
 * Wraps a tree-database node whose integer record type decides which of many nested record classes
 * holds its payload. Typed accessors ask the inherited GetDataRecord for a record by a fixed type
 * code, and the RecordTypes enum gives every code a name. LoadCurrentRecord maps the leaf's own
 * stored code to its record class. Each record class keeps its values in internal fields and marks
 * itself dirty when any setter runs. Load reads those fields from a BinaryReader in a fixed order
 * and clears the flag; Update writes them back in the same order, but only while the record is
 * dirty.
 */
using System;
using System.IO;

using DalviLin.Legacy.TreeData;

namespace DalviLin.ExamEngine
{
    /// <summary>
    /// Exam-specific leaf that adds typed access to the payload records of a TypedDataLeaf. Every
    /// accessor, LoadCurrentRecord and the RecordTypes enum must agree on the type codes, so adding
    /// a record kind means adding an enum member, a switch case, an accessor and a nested record
    /// class, all using the same number.
    /// </summary>
    public class ExamDBLeaf : TypedDataLeaf
    {
        /// <summary>
        /// Backing field for Common; stays null until the Common getter first runs, and is internal
        /// so other code in the assembly can read or reset it.
        /// </summary>
        internal CommonRecord cachedCommonRecord;

        #region Constructors

        /// <summary>
        /// Builds a leaf around existing leaf metadata, for example one read from a database; the
        /// base class keeps the LeafInfo that RecordType later reads.
        /// </summary>
        public ExamDBLeaf(TreeDB db, LeafInfo leafInfo)
        : base(db, leafInfo)
        {
        }

        /// <summary>
        /// Builds a new child leaf of the given record type; the enum is passed as its underlying
        /// int, so RecordTypes.cLabel reaches the base as 39.
        /// </summary>
        public ExamDBLeaf(TreeDB db, RecordTypes recType, ExamDBLeaf parentLeaf)
        : base(db, Convert.ToInt32(recType), parentLeaf)
        {
        }
        #endregion
        #region Read-Only Properties

        /// <summary>
        /// Child leaves of this node, cast to the exam-specific collection type; an explicit cast
        /// like this throws InvalidCastException if the base returns some other collection type.
        /// </summary>
        public ExamDBLeaves Items
        {
            get
            {
                return (ExamDBLeaves)base.Items;
            }
        }

        /// <summary>
        /// The leaf's stored type code as a RecordTypes value. Casting an int to an enum never
        /// checks the value, so a stored code with no matching member comes back as an unnamed enum
        /// value and matches no case in LoadCurrentRecord.
        /// </summary>
        public RecordTypes RecordType
        {
            get
            {
                return (RecordTypes)base.LeafInfo._recType;
            }
        }
        #endregion
        #region Data Record

        /// <summary>
        /// The typed accessors all work the same way: each passes its record class and a literal
        /// type code equal to the matching RecordTypes member to GetDataRecord, then casts the
        /// result. They do not check RecordType, so the caller must ask for the record that matches
        /// the leaf's own type.
        /// </summary>
        public QuestionsRecord Questions
        {
            get
            {
                // 7332 is the same number as RecordTypes.Questions; if either one changes, the
                // other has to change with it.
                return (QuestionsRecord)GetDataRecord(typeof(QuestionsRecord), 7332);
            }
        }

        public CaseStudyRecord CaseStudy
        {
            get
            {
                return (CaseStudyRecord)GetDataRecord(typeof(CaseStudyRecord), 15829);
            }
        }

        public CaseStudy2Record CaseStudy2
        {
            get
            {
                return (CaseStudy2Record)GetDataRecord(typeof(CaseStudy2Record), 30539);
            }
        }

        public CaseLinkRecord CaseLink
        {
            get
            {
                return (CaseLinkRecord)GetDataRecord(typeof(CaseLinkRecord), 30576);
            }
        }

        public QuestionRecord Question
        {
            get
            {
                return (QuestionRecord)GetDataRecord(typeof(QuestionRecord), 15543);
            }
        }

        public ObjectivesRecord Objectives
        {
            get
            {
                return (ObjectivesRecord)GetDataRecord(typeof(ObjectivesRecord), 512);
            }
        }

        public HeaderRecord Header
        {
            get
            {
                return (HeaderRecord)GetDataRecord(typeof(HeaderRecord), 476);
            }
        }

        public ObjectiveRecord Objective
        {
            get
            {
                return (ObjectiveRecord)GetDataRecord(typeof(ObjectiveRecord), 479);
            }
        }

        /// <summary>
        /// The c-prefixed accessors from here on use the small codes 2 to 69 and the larger codes
        /// such as 17206 or 30435, each matching the enum member of the same name.
        /// </summary>
        public cBevelRecord cBevel
        {
            get
            {
                return (cBevelRecord)GetDataRecord(typeof(cBevelRecord), 2);
            }
        }

        public cComboBoxRecord cComboBox
        {
            get
            {
                return (cComboBoxRecord)GetDataRecord(typeof(cComboBoxRecord), 5);
            }
        }

        public cHiddenRecord cHidden
        {
            get
            {
                return (cHiddenRecord)GetDataRecord(typeof(cHiddenRecord), 8);
            }
        }

        public cDragZoneRecord cDragZone
        {
            get
            {
                return (cDragZoneRecord)GetDataRecord(typeof(cDragZoneRecord), 11);
            }
        }

        public cDropZoneRecord cDropZone
        {
            get
            {
                return (cDropZoneRecord)GetDataRecord(typeof(cDropZoneRecord), 14);
            }
        }

        public cEditRecord cEdit
        {
            get
            {
                return (cEditRecord)GetDataRecord(typeof(cEditRecord), 17);
            }
        }

        public cHotSpotRecord cHotSpot
        {
            get
            {
                return (cHotSpotRecord)GetDataRecord(typeof(cHotSpotRecord), 36);
            }
        }

        public cHotSpotRegionRecord cHotSpotRegion
        {
            get
            {
                return (cHotSpotRegionRecord)GetDataRecord(typeof(cHotSpotRegionRecord), 17206);
            }
        }

        public cHTMLFileRecord cHTMLFile
        {
            get
            {
                return (cHTMLFileRecord)GetDataRecord(typeof(cHTMLFileRecord), 15961);
            }
        }

        public cLegacyRecord cLegacy
        {
            get
            {
                return (cLegacyRecord)GetDataRecord(typeof(cLegacyRecord), 30435);
            }
        }

        public cLabelRecord cLabel
        {
            get
            {
                return (cLabelRecord)GetDataRecord(typeof(cLabelRecord), 39);
            }
        }

        public cImageRecord cImage
        {
            get
            {
                return (cImageRecord)GetDataRecord(typeof(cImageRecord), 42);
            }
        }

        public cImageButtonRecord cImageButton
        {
            get
            {
                return (cImageButtonRecord)GetDataRecord(typeof(cImageButtonRecord), 45);
            }
        }

        public cImageLabelRecord cImageLabel
        {
            get
            {
                return (cImageLabelRecord)GetDataRecord(typeof(cImageLabelRecord), 17836);
            }
        }

        public cLaunchButtonRecord cLaunchButton
        {
            get
            {
                return (cLaunchButtonRecord)GetDataRecord(typeof(cLaunchButtonRecord), 48);
            }
        }

        public cMCRecord cMC
        {
            get
            {
                return (cMCRecord)GetDataRecord(typeof(cMCRecord), 54);
            }
        }

        public cMCItemRecord cMCItem
        {
            get
            {
                return (cMCItemRecord)GetDataRecord(typeof(cMCItemRecord), 11112);
            }
        }

        public cSACRecord cSAC
        {
            get
            {
                return (cSACRecord)GetDataRecord(typeof(cSACRecord), 57);
            }
        }

        public cSACBoxRecord cSACBox
        {
            get
            {
                return (cSACBoxRecord)GetDataRecord(typeof(cSACBoxRecord), 29838);
            }
        }

        public cSACLinkRecord cSACLink
        {
            get
            {
                return (cSACLinkRecord)GetDataRecord(typeof(cSACLinkRecord), 29881);
            }
        }

        public cSequenceRecord cSequence
        {
            get
            {
                return (cSequenceRecord)GetDataRecord(typeof(cSequenceRecord), 60);
            }
        }

        public cSimulationRecord cSimulation
        {
            get
            {
                return (cSimulationRecord)GetDataRecord(typeof(cSimulationRecord), 63);
            }
        }

        public cAddOnRecord cAddOn
        {
            get
            {
                return (cAddOnRecord)GetDataRecord(typeof(cAddOnRecord), 30295);
            }
        }

        public cSpinEditRecord cSpinEdit
        {
            get
            {
                return (cSpinEditRecord)GetDataRecord(typeof(cSpinEditRecord), 66);
            }
        }

        public cTreeViewRecord cTreeView
        {
            get
            {
                return (cTreeViewRecord)GetDataRecord(typeof(cTreeViewRecord), 69);
            }
        }

        public cGroupNodeRecord cGroupNode
        {
            get
            {
                return (cGroupNodeRecord)GetDataRecord(typeof(cGroupNodeRecord), 21615);
            }
        }

        public cItemNodeRecord cItemNode
        {
            get
            {
                return (cItemNodeRecord)GetDataRecord(typeof(cItemNodeRecord), 22023);
            }
        }

        /// <summary>
        /// Exam-wide settings record with code 11472, RecordTypes.Properties. Its class below holds
        /// the largest field list in this leaf.
        /// </summary>
        public PropertiesRecord Properties
        {
            get
            {
                return (PropertiesRecord)GetDataRecord(typeof(PropertiesRecord), 11472);
            }
        }

        public NoPrintReportRecord NoPrintReport
        {
            get
            {
                return (NoPrintReportRecord)GetDataRecord(typeof(NoPrintReportRecord), 30498);
            }
        }

        public PartialScoringRecord PartialScoring
        {
            get
            {
                return (PartialScoringRecord)GetDataRecord(typeof(PartialScoringRecord), 30502);
            }
        }

        public ExamFileRecord ExamFile
        {
            get
            {
                return (ExamFileRecord)GetDataRecord(typeof(ExamFileRecord), 12774);
            }
        }

        public CaseQuestionRecord CaseQuestion
        {
            get
            {
                return (CaseQuestionRecord)GetDataRecord(typeof(CaseQuestionRecord), 13738);
            }
        }

        public SelectedQuestionRecord SelectedQuestion
        {
            get
            {
                return (SelectedQuestionRecord)GetDataRecord(typeof(SelectedQuestionRecord), 12998);
            }
        }

        public KeyValueRecord KeyValue
        {
            get
            {
                return (KeyValueRecord)GetDataRecord(typeof(KeyValueRecord), 30511);
            }
        }
        /// <summary>
        /// Per-leaf helper object, created on first access and then reused. It is not a
        /// TypedDataRecord and is never loaded or written through GetDataRecord.
        /// </summary>
        public CommonRecord Common
        {
            get
            {
                // Lazy creation: the first read creates a CommonRecord tied to this leaf, and
                // later reads return that same instance for the life of the leaf.
                if(cachedCommonRecord == null) cachedCommonRecord = new CommonRecord(this);
                return cachedCommonRecord;
            }
        }

        /// <summary>
        /// Resolves the record class for this leaf's own type code and asks GetDataRecord for it.
        /// The result is discarded, so the call matters only for whatever GetDataRecord does
        /// besides returning the record. For example, a leaf whose stored code is 54 maps to
        /// cMCRecord and calls GetDataRecord(typeof(cMCRecord), 54).
        /// </summary>
        internal void LoadCurrentRecord()
        {
            // Stays null when the stored code has no case below, which turns the whole method into
            // a no-op.
            Type recordClass = null;
            // One case per RecordTypes member, each pairing the member with the class of the same
            // name plus "Record"; keep this list in step with the enum and the accessors.
            switch(RecordType)
            {
                case RecordTypes.Questions: recordClass = typeof(QuestionsRecord); break;
                case RecordTypes.CaseStudy: recordClass = typeof(CaseStudyRecord); break;
                case RecordTypes.CaseStudy2: recordClass = typeof(CaseStudy2Record); break;
                case RecordTypes.CaseLink: recordClass = typeof(CaseLinkRecord); break;
                case RecordTypes.Question: recordClass = typeof(QuestionRecord); break;
                case RecordTypes.Objectives: recordClass = typeof(ObjectivesRecord); break;
                case RecordTypes.Header: recordClass = typeof(HeaderRecord); break;
                case RecordTypes.Objective: recordClass = typeof(ObjectiveRecord); break;
                case RecordTypes.cBevel: recordClass = typeof(cBevelRecord); break;
                case RecordTypes.cComboBox: recordClass = typeof(cComboBoxRecord); break;
                case RecordTypes.cHidden: recordClass = typeof(cHiddenRecord); break;
                case RecordTypes.cDragZone: recordClass = typeof(cDragZoneRecord); break;
                case RecordTypes.cDropZone: recordClass = typeof(cDropZoneRecord); break;
                case RecordTypes.cEdit: recordClass = typeof(cEditRecord); break;
                case RecordTypes.cHotSpot: recordClass = typeof(cHotSpotRecord); break;
                case RecordTypes.cHotSpotRegion: recordClass = typeof(cHotSpotRegionRecord); break;
                case RecordTypes.cHTMLFile: recordClass = typeof(cHTMLFileRecord); break;
                case RecordTypes.cLegacy: recordClass = typeof(cLegacyRecord); break;
                case RecordTypes.cLabel: recordClass = typeof(cLabelRecord); break;
                case RecordTypes.cImage: recordClass = typeof(cImageRecord); break;
                case RecordTypes.cImageButton: recordClass = typeof(cImageButtonRecord); break;
                case RecordTypes.cImageLabel: recordClass = typeof(cImageLabelRecord); break;
                case RecordTypes.cLaunchButton: recordClass = typeof(cLaunchButtonRecord); break;
                case RecordTypes.cMC: recordClass = typeof(cMCRecord); break;
                case RecordTypes.cMCItem: recordClass = typeof(cMCItemRecord); break;
                case RecordTypes.cSAC: recordClass = typeof(cSACRecord); break;
                case RecordTypes.cSACBox: recordClass = typeof(cSACBoxRecord); break;
                case RecordTypes.cSACLink: recordClass = typeof(cSACLinkRecord); break;
                case RecordTypes.cSequence: recordClass = typeof(cSequenceRecord); break;
                case RecordTypes.cSimulation: recordClass = typeof(cSimulationRecord); break;
                case RecordTypes.cAddOn: recordClass = typeof(cAddOnRecord); break;
                case RecordTypes.cSpinEdit: recordClass = typeof(cSpinEditRecord); break;
                case RecordTypes.cTreeView: recordClass = typeof(cTreeViewRecord); break;
                case RecordTypes.cGroupNode: recordClass = typeof(cGroupNodeRecord); break;
                case RecordTypes.cItemNode: recordClass = typeof(cItemNodeRecord); break;
                case RecordTypes.Properties: recordClass = typeof(PropertiesRecord); break;
                case RecordTypes.NoPrintReport: recordClass = typeof(NoPrintReportRecord); break;
                case RecordTypes.PartialScoring: recordClass = typeof(PartialScoringRecord); break;
                case RecordTypes.ExamFile: recordClass = typeof(ExamFileRecord); break;
                case RecordTypes.CaseQuestion: recordClass = typeof(CaseQuestionRecord); break;
                case RecordTypes.SelectedQuestion: recordClass = typeof(SelectedQuestionRecord); break;
                case RecordTypes.KeyValue: recordClass = typeof(KeyValueRecord); break;
            }
            // Skips codes that are not enum members, so a leaf with an unknown type code is left
            // alone instead of being passed to GetDataRecord with a null type.
            if(recordClass != null)
            {
                // Converting RecordType back to int gives the same code the matching accessor
                // passes as a literal, so both paths ask GetDataRecord for identical arguments.
                GetDataRecord(recordClass, Convert.ToInt32(RecordType));
            }
        }
        #endregion
        #region Record Types

        /// <summary>
        /// Names for the integer type codes stored in each leaf; the numbers are the codes
        /// persisted in the database, so existing members must keep their values.
        /// </summary>
        public enum RecordTypes : int
        {
            Questions = 7332,
            CaseStudy = 15829,
            CaseStudy2 = 30539,
            CaseLink = 30576,
            Question = 15543,
            Objectives = 512,
            Header = 476,
            Objective = 479,
            cBevel = 2,
            cComboBox = 5,
            cHidden = 8,
            cDragZone = 11,
            cDropZone = 14,
            cEdit = 17,
            cHotSpot = 36,
            cHotSpotRegion = 17206,
            cHTMLFile = 15961,
            cLegacy = 30435,
            cLabel = 39,
            cImage = 42,
            cImageButton = 45,
            cImageLabel = 17836,
            cLaunchButton = 48,
            cMC = 54,
            cMCItem = 11112,
            cSAC = 57,
            cSACBox = 29838,
            cSACLink = 29881,
            cSequence = 60,
            cSimulation = 63,
            cAddOn = 30295,
            cSpinEdit = 66,
            cTreeView = 69,
            cGroupNode = 21615,
            cItemNode = 22023,
            Properties = 11472,
            NoPrintReport = 30498,
            PartialScoring = 30502,
            ExamFile = 12774,
            CaseQuestion = 13738,
            SelectedQuestion = 12998,
            KeyValue = 30511
        }
        #endregion
        #region Internal Data

        /// <summary>
        /// Record for a cAddOn leaf: a button caption, a file name, a parameters string and a
        /// position and size. It has the same seven fields, and the same read and write order, as
        /// cLaunchButtonRecord; only the default caption differs.
        /// </summary>
        public class cAddOnRecord : TypedDataRecord
        {
            /// <summary>
            /// Field initializers are the values of a newly built record; Load replaces all seven
            /// of them with stored values.
            /// </summary>
            internal String buttonTextValue = "";
            internal String fileNameValue = "";
            internal Int32 heightValue = 25;
            internal Int32 leftValue = 0;
            internal String parametersValue = "";
            internal Int32 topValue = 0;
            internal Int32 widthValue = 75;

            /// <summary>
            /// Sets leftValue to 0, the value its initializer already gives, so a new record starts
            /// at Left 0, Top 0, Width 75 and Height 25.
            /// </summary>
            public cAddOnRecord()
            {
                leftValue = 0;
            }

            public String ButtonText
            {
                get
                {
                    return buttonTextValue;
                }
                set
                {
                    buttonTextValue = value;
                    // Any assignment marks the whole record dirty, even one that stores the same
                    // text, and Update then rewrites all seven fields.
                    _modified = true;
                }
            }

            public String FileName
            {
                get
                {
                    return fileNameValue;
                }
                set
                {
                    fileNameValue = value;
                    _modified = true;
                }
            }

            public Int32 Height
            {
                get
                {
                    return heightValue;
                }
                set
                {
                    heightValue = value;
                    _modified = true;
                }
            }

            public Int32 Left
            {
                get
                {
                    return leftValue;
                }
                set
                {
                    leftValue = value;
                    _modified = true;
                }
            }

            public String Parameters
            {
                get
                {
                    return parametersValue;
                }
                set
                {
                    parametersValue = value;
                    _modified = true;
                }
            }

            public Int32 Top
            {
                get
                {
                    return topValue;
                }
                set
                {
                    topValue = value;
                    _modified = true;
                }
            }

            public Int32 Width
            {
                get
                {
                    return widthValue;
                }
                set
                {
                    widthValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads in this order: ButtonText, FileName as strings, Height and Left as ints,
            /// Parameters as a string, Top and Width as ints. Update must write in the same order,
            /// because the stream holds no field names. The last step clears the dirty flag, so the
            /// values just loaded are not written back unless a setter runs.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadStringField(reader, ref buttonTextValue);
                LoadStringField(reader, ref fileNameValue);
                LoadIntegerField(reader, ref heightValue);
                LoadIntegerField(reader, ref leftValue);
                LoadStringField(reader, ref parametersValue);
                LoadIntegerField(reader, ref topValue);
                LoadIntegerField(reader, ref widthValue);
                _modified = false;
            }

            /// <summary>
            /// Writes all seven fields in Load's order and returns true when the record is dirty;
            /// otherwise it writes nothing and returns false. It does not clear _modified, so a
            /// second call writes the fields again.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateStringField(writer, buttonTextValue);
                    UpdateStringField(writer, fileNameValue);
                    UpdateIntegerField(writer, heightValue);
                    UpdateIntegerField(writer, leftValue);
                    UpdateStringField(writer, parametersValue);
                    UpdateIntegerField(writer, topValue);
                    UpdateIntegerField(writer, widthValue);
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for a CaseLink leaf: link text and an href string.
        /// </summary>
        public class CaseLinkRecord : TypedDataRecord
        {
            /// <summary>
            /// Declared before linkTextValue, but both Load and Update handle it second; the stream
            /// order is set by those methods, not by the order of the fields.
            /// </summary>
            internal String hrefValue = "";
            internal String linkTextValue = "";

            public CaseLinkRecord()
            {
            }

            public String LinkText
            {
                get
                {
                    return linkTextValue;
                }
                set
                {
                    linkTextValue = value;
                    _modified = true;
                }
            }

            public String href
            {
                get
                {
                    return hrefValue;
                }
                set
                {
                    hrefValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads LinkText first and href second, both as strings; then clears the dirty flag.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadStringField(reader, ref linkTextValue);
                LoadStringField(reader, ref hrefValue);
                _modified = false;
            }

            /// <summary>
            /// When dirty, writes LinkText then href and returns true; a clean record writes
            /// nothing and returns false.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateStringField(writer, linkTextValue);
                    UpdateStringField(writer, hrefValue);
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for a CaseQuestion leaf: an ID, an include or exclude status and a question
        /// total. SelectedQuestionRecord has the same first two fields, without the total.
        /// </summary>
        public class CaseQuestionRecord : TypedDataRecord
        {
            internal Int32 idValue;
            /// <summary>
            /// New records start as Exclude until a setter or Load changes the status.
            /// </summary>
            internal ExamDB.StatusValues statusValue = ExamDB.StatusValues.Exclude;
            /// <summary>
            /// Starts at 0, the C# default for an Int32 field with no initializer, as does idValue.
            /// </summary>
            internal Int32 totalQuestionsValue;

            public CaseQuestionRecord()
            {
            }

            public Int32 ID
            {
                get
                {
                    return idValue;
                }
                set
                {
                    idValue = value;
                    _modified = true;
                }
            }

            public ExamDB.StatusValues Status
            {
                get
                {
                    return statusValue;
                }
                set
                {
                    statusValue = value;
                    _modified = true;
                }
            }

            public Int32 TotalNumberQuestions
            {
                get
                {
                    return totalQuestionsValue;
                }
                set
                {
                    totalQuestionsValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads the ID, then the status as an int that is cast to ExamDB.StatusValues, then
            /// the total. The cast keeps any stored int, even one with no named status, and Update
            /// writes it back unchanged.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadIntegerField(reader, ref idValue);
                // The status goes through a local because its field is an enum and
                // LoadIntegerField takes an Int32 by reference.
                Int32 v = 0;
                LoadIntegerField(reader, ref v);
                statusValue = (ExamDB.StatusValues)v;
                LoadIntegerField(reader, ref totalQuestionsValue);
                _modified = false;
            }

            /// <summary>
            /// Writes ID, status and total as three ints in Load's order; the status is turned back
            /// into its underlying int with Convert.ToInt32. It returns false without writing when
            /// the record is clean.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateIntegerField(writer, idValue);
                    UpdateIntegerField(writer, Convert.ToInt32(Status));
                    UpdateIntegerField(writer, totalQuestionsValue);
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for a CaseStudy2 leaf: a description, a height, an href, a question-randomizing
        /// flag and a time limit kept as separate hours, minutes and seconds.
        /// </summary>
        public class CaseStudy2Record : TypedDataRecord
        {
            /// <summary>
            /// The verbatim empty literal is the same value as the plain one used elsewhere; new
            /// records start with an empty description.
            /// </summary>
            internal String descriptionValue = @"";
            internal Int32 heightValue;
            internal String hrefValue = "";
            internal Boolean randomizeQuestionsValue;
            internal Int32 timeLimitHoursValue;
            internal Int32 timeLimitMinutesValue;
            /// <summary>
            /// The time limit is stored as three independent ints, and no setter normalizes them:
            /// setting TimeLimitMinutes to 90 keeps 90 rather than carrying into the hours.
            /// </summary>
            internal Int32 timeLimitSecondsValue = 0;

            /// <summary>
            /// After construction all three time-limit parts are 0, Height is 0 and
            /// RandomizeQuestions is false.
            /// </summary>
            public CaseStudy2Record()
            {
                timeLimitSecondsValue = 0;
                timeLimitMinutesValue = 0;
            }

            public String Description
            {
                get
                {
                    return descriptionValue;
                }
                set
                {
                    descriptionValue = value;
                    _modified = true;
                }
            }

            public Int32 Height
            {
                get
                {
                    return heightValue;
                }
                set
                {
                    heightValue = value;
                    _modified = true;
                }
            }

            public String href
            {
                get
                {
                    return hrefValue;
                }
                set
                {
                    hrefValue = value;
                    _modified = true;
                }
            }

            public Boolean RandomizeQuestions
            {
                get
                {
                    return randomizeQuestionsValue;
                }
                set
                {
                    randomizeQuestionsValue = value;
                    _modified = true;
                }
            }

            public Int32 TimeLimitHours
            {
                get
                {
                    return timeLimitHoursValue;
                }
                set
                {
                    timeLimitHoursValue = value;
                    _modified = true;
                }
            }

            public Int32 TimeLimitMinutes
            {
                get
                {
                    return timeLimitMinutesValue;
                }
                set
                {
                    timeLimitMinutesValue = value;
                    _modified = true;
                }
            }

            public Int32 TimeLimitSeconds
            {
                get
                {
                    return timeLimitSecondsValue;
                }
                set
                {
                    timeLimitSecondsValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads in this order: Description as a string, Height as an int, href as a string,
            /// RandomizeQuestions as a boolean, then hours, minutes and seconds as ints. Update
            /// writes them in the same order.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadStringField(reader, ref descriptionValue);
                LoadIntegerField(reader, ref heightValue);
                LoadStringField(reader, ref hrefValue);
                LoadBooleanField(reader, ref randomizeQuestionsValue);
                LoadIntegerField(reader, ref timeLimitHoursValue);
                LoadIntegerField(reader, ref timeLimitMinutesValue);
                LoadIntegerField(reader, ref timeLimitSecondsValue);
                _modified = false;
            }

            /// <summary>
            /// Writes the seven fields in Load's order when dirty and returns true; returns false
            /// and writes nothing when clean.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateStringField(writer, descriptionValue);
                    UpdateIntegerField(writer, heightValue);
                    UpdateStringField(writer, hrefValue);
                    UpdateBooleanField(writer, randomizeQuestionsValue);
                    UpdateIntegerField(writer, timeLimitHoursValue);
                    UpdateIntegerField(writer, timeLimitMinutesValue);
                    UpdateIntegerField(writer, timeLimitSecondsValue);
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for a CaseStudy leaf, holding a single description string.
        /// </summary>
        public class CaseStudyRecord : TypedDataRecord
        {
            internal String descriptionValue = @"";

            public CaseStudyRecord()
            {
            }

            public String Description
            {
                get
                {
                    return descriptionValue;
                }
                set
                {
                    descriptionValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads the description string and clears the dirty flag.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadStringField(reader, ref descriptionValue);
                _modified = false;
            }

            /// <summary>
            /// Writes the description and returns true only when a setter has run since
            /// construction or the last Load.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateStringField(writer, descriptionValue);
                    return true;
                }
                return false;
            }
            #endregion
        }



        /// <summary>
        /// Record for a cBevel leaf: position, size, and a shape and style chosen from ExamDB
        /// enums.
        /// </summary>
        public class cBevelRecord : TypedDataRecord
        {
            /// <summary>
            /// New bevels are 100 by 100 at the origin, with a Frame shape and a Lowered style.
            /// </summary>
            internal Int32 heightValue = 100;
            internal Int32 leftValue;
            internal ExamDB.ShapeValues shapeValue = ExamDB.ShapeValues.Frame;
            internal ExamDB.StyleValues styleValue = ExamDB.StyleValues.Lowered;
            internal Int32 topValue;
            internal Int32 widthValue = 100;

            public cBevelRecord()
            {
            }

            public Int32 Left
            {
                get
                {
                    return leftValue;
                }
                set
                {
                    leftValue = value;
                    _modified = true;
                }
            }

            public Int32 Height
            {
                get
                {
                    return heightValue;
                }
                set
                {
                    heightValue = value;
                    _modified = true;
                }
            }

            public ExamDB.ShapeValues Shape
            {
                get
                {
                    return shapeValue;
                }
                set
                {
                    shapeValue = value;
                    _modified = true;
                }
            }

            public ExamDB.StyleValues Style
            {
                get
                {
                    return styleValue;
                }
                set
                {
                    styleValue = value;
                    _modified = true;
                }
            }

            public Int32 Top
            {
                get
                {
                    return topValue;
                }
                set
                {
                    topValue = value;
                    _modified = true;
                }
            }

            public Int32 Width
            {
                get
                {
                    return widthValue;
                }
                set
                {
                    widthValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads Left, Height, then shape and style as ints cast to their enums, then Top and
            /// Width. Left comes before Height here, unlike the other layouts in this leaf, so this
            /// order must be matched exactly by Update.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadIntegerField(reader, ref leftValue);
                LoadIntegerField(reader, ref heightValue);
                // Two separate locals hold the raw shape and style ints, because enum fields
                // cannot be passed to LoadIntegerField by reference.
                Int32 v = 0;
                LoadIntegerField(reader, ref v);
                shapeValue = (ExamDB.ShapeValues)v;
                Int32 av = 0;
                LoadIntegerField(reader, ref av);
                styleValue = (ExamDB.StyleValues)av;
                LoadIntegerField(reader, ref topValue);
                LoadIntegerField(reader, ref widthValue);
                _modified = false;
            }

            /// <summary>
            /// Writes left, height, shape int, style int, top and width in Load's order when dirty,
            /// and returns true; otherwise returns false.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateIntegerField(writer, leftValue);
                    UpdateIntegerField(writer, heightValue);
                    UpdateIntegerField(writer, Convert.ToInt32(Shape));
                    UpdateIntegerField(writer, Convert.ToInt32(Style));
                    UpdateIntegerField(writer, topValue);
                    UpdateIntegerField(writer, widthValue);
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for a cComboBox leaf: the selected index, the items as one string, and a position
        /// and width; it has no height field.
        /// </summary>
        public class cComboBoxRecord : TypedDataRecord
        {
            /// <summary>
            /// Starts at 0. No code here checks it against the items string, so any int can be
            /// stored.
            /// </summary>
            internal Int32 indexValue;
            /// <summary>
            /// Default items text for a new combo box, replaced by Load; the whole list is held as
            /// one string.
            /// </summary>
            internal String itemsValue = @"Dropdown list political entity identifier";
            internal Int32 leftValue = 40;
            internal Int32 topValue = 80;
            internal Int32 widthValue = 121;

            public cComboBoxRecord()
            {
            }

            public Int32 Index
            {
                get
                {
                    return indexValue;
                }
                set
                {
                    indexValue = value;
                    _modified = true;
                }
            }

            public String Items
            {
                get
                {
                    return itemsValue;
                }
                set
                {
                    itemsValue = value;
                    _modified = true;
                }
            }

            public Int32 Left
            {
                get
                {
                    return leftValue;
                }
                set
                {
                    leftValue = value;
                    _modified = true;
                }
            }

            public Int32 Top
            {
                get
                {
                    return topValue;
                }
                set
                {
                    topValue = value;
                    _modified = true;
                }
            }

            public Int32 Width
            {
                get
                {
                    return widthValue;
                }
                set
                {
                    widthValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads in this order: Index as an int, Items as a string, then Left, Top and Width as
            /// ints; then clears the dirty flag.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadIntegerField(reader, ref indexValue);
                LoadStringField(reader, ref itemsValue);
                LoadIntegerField(reader, ref leftValue);
                LoadIntegerField(reader, ref topValue);
                LoadIntegerField(reader, ref widthValue);
                _modified = false;
            }

            /// <summary>
            /// Writes the five fields in Load's order when dirty; a clean record writes nothing and
            /// returns false.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateIntegerField(writer, indexValue);
                    UpdateStringField(writer, itemsValue);
                    UpdateIntegerField(writer, leftValue);
                    UpdateIntegerField(writer, topValue);
                    UpdateIntegerField(writer, widthValue);
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for a cDragZone leaf: a clear-on-drag flag, a text, and a position and width.
        /// </summary>
        public class cDragZoneRecord : TypedDataRecord
        {
            internal Boolean clearOnDragValue;
            internal Int32 leftValue;
            internal String textValue = "";
            internal Int32 topValue;
            /// <summary>
            /// New drag zones are 121 wide at the origin, with empty text and ClearOnDrag false.
            /// </summary>
            internal Int32 widthValue = 121;

            public cDragZoneRecord()
            {
            }

            public Boolean ClearOnDrag
            {
                get
                {
                    return clearOnDragValue;
                }
                set
                {
                    clearOnDragValue = value;
                    _modified = true;
                }
            }

            public Int32 Left
            {
                get
                {
                    return leftValue;
                }
                set
                {
                    leftValue = value;
                    _modified = true;
                }
            }

            public String Text
            {
                get
                {
                    return textValue;
                }
                set
                {
                    textValue = value;
                    _modified = true;
                }
            }

            public Int32 Top
            {
                get
                {
                    return topValue;
                }
                set
                {
                    topValue = value;
                    _modified = true;
                }
            }

            public Int32 Width
            {
                get
                {
                    return widthValue;
                }
                set
                {
                    widthValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads ClearOnDrag as a boolean first, then Left, Text as a string, Top and Width.
            /// Update mirrors this order, boolean first.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadBooleanField(reader, ref clearOnDragValue);
                LoadIntegerField(reader, ref leftValue);
                LoadStringField(reader, ref textValue);
                LoadIntegerField(reader, ref topValue);
                LoadIntegerField(reader, ref widthValue);
                _modified = false;
            }

            /// <summary>
            /// When dirty, writes the boolean, left, text, top and width and returns true;
            /// otherwise returns false.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateBooleanField(writer, clearOnDragValue);
                    UpdateIntegerField(writer, leftValue);
                    UpdateStringField(writer, textValue);
                    UpdateIntegerField(writer, topValue);
                    UpdateIntegerField(writer, widthValue);
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for a cDropZone leaf: a reference to another leaf held as a leaf id, a group
        /// number, and a position and width.
        /// </summary>
        public class cDropZoneRecord : TypedDataRecord
        {
            /// <summary>
            /// Only the LeafId of this object is read and written. The field is passed by ref in
            /// Load, so LeafId is a field of Reference, not a property.
            /// </summary>
            internal Reference dragZoneValue = new Reference();
            internal Int32 groupValue;
            internal Int32 leftValue;
            internal Int32 topValue;
            internal Int32 widthValue = 121;

            public cDropZoneRecord()
            {
            }

            /// <summary>
            /// Assigning a whole Reference marks the record dirty; changing LeafId on the object
            /// this getter returns does not set the flag.
            /// </summary>
            public Reference DragZone
            {
                get
                {
                    return dragZoneValue;
                }
                set
                {
                    dragZoneValue = value;
                    _modified = true;
                }
            }

            public Int32 Group
            {
                get
                {
                    return groupValue;
                }
                set
                {
                    groupValue = value;
                    _modified = true;
                }
            }

            public Int32 Left
            {
                get
                {
                    return leftValue;
                }
                set
                {
                    leftValue = value;
                    _modified = true;
                }
            }

            public Int32 Top
            {
                get
                {
                    return topValue;
                }
                set
                {
                    topValue = value;
                    _modified = true;
                }
            }

            public Int32 Width
            {
                get
                {
                    return widthValue;
                }
                set
                {
                    widthValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads DragZone's leaf id, Group, Left, Top and Width, all as ints, and clears the
            /// dirty flag.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                // The drag-zone reference is read straight into the existing Reference's LeafId,
                // so Load keeps the same Reference instance and only its id changes.
                LoadIntegerField(reader, ref dragZoneValue.LeafId);
                LoadIntegerField(reader, ref groupValue);
                LoadIntegerField(reader, ref leftValue);
                LoadIntegerField(reader, ref topValue);
                LoadIntegerField(reader, ref widthValue);
                _modified = false;
            }

            /// <summary>
            /// When dirty, writes the referenced leaf id followed by group, left, top and width,
            /// and returns true; a clean record writes nothing.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateIntegerField(writer, dragZoneValue.LeafId);
                    UpdateIntegerField(writer, groupValue);
                    UpdateIntegerField(writer, leftValue);
                    UpdateIntegerField(writer, topValue);
                    UpdateIntegerField(writer, widthValue);
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for a cEdit leaf: a case-sensitivity flag, a group number, a position, a width
        /// and the text.
        /// </summary>
        public class cEditRecord : TypedDataRecord
        {
            internal Boolean caseSensitiveValue;
            internal Int32 groupValue;
            /// <summary>
            /// New edit boxes sit at Left 40, Top 80 and are 121 wide, the same defaults as
            /// cComboBoxRecord.
            /// </summary>
            internal Int32 leftValue = 40;
            internal String textValue = @"";
            internal Int32 topValue = 80;
            internal Int32 widthValue = 121;

            public cEditRecord()
            {
            }

            public Boolean CaseSensitive
            {
                get
                {
                    return caseSensitiveValue;
                }
                set
                {
                    caseSensitiveValue = value;
                    _modified = true;
                }
            }

            public Int32 Group
            {
                get
                {
                    return groupValue;
                }
                set
                {
                    groupValue = value;
                    _modified = true;
                }
            }

            public Int32 Left
            {
                get
                {
                    return leftValue;
                }
                set
                {
                    leftValue = value;
                    _modified = true;
                }
            }

            public Int32 Top
            {
                get
                {
                    return topValue;
                }
                set
                {
                    topValue = value;
                    _modified = true;
                }
            }

            public String Text
            {
                get
                {
                    return textValue;
                }
                set
                {
                    textValue = value;
                    _modified = true;
                }
            }

            public Int32 Width
            {
                get
                {
                    return widthValue;
                }
                set
                {
                    widthValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads CaseSensitive as a boolean, then Group, Left and Top as ints, Text as a
            /// string, and Width as an int. Text comes after Top in the stream even though the Text
            /// property is declared after Top only by chance; the Load order is what counts.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadBooleanField(reader, ref caseSensitiveValue);
                LoadIntegerField(reader, ref groupValue);
                LoadIntegerField(reader, ref leftValue);
                LoadIntegerField(reader, ref topValue);
                LoadStringField(reader, ref textValue);
                LoadIntegerField(reader, ref widthValue);
                _modified = false;
            }

            /// <summary>
            /// Writes the six fields in Load's order when dirty and returns true; returns false
            /// with no output when clean.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateBooleanField(writer, caseSensitiveValue);
                    UpdateIntegerField(writer, groupValue);
                    UpdateIntegerField(writer, leftValue);
                    UpdateIntegerField(writer, topValue);
                    UpdateStringField(writer, textValue);
                    UpdateIntegerField(writer, widthValue);
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for a cGroupNode leaf, holding one text string; its layout is the same as
        /// cItemNodeRecord's.
        /// </summary>
        public class cGroupNodeRecord : TypedDataRecord
        {
            internal String textValue = "";

            public cGroupNodeRecord()
            {
            }

            public String Text
            {
                get
                {
                    return textValue;
                }
                set
                {
                    textValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads the text string and clears the dirty flag.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadStringField(reader, ref textValue);
                _modified = false;
            }

            /// <summary>
            /// Writes the text only when dirty, and reports whether it did.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateStringField(writer, textValue);
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for a cHidden leaf: a text string with a left and top position and no size.
        /// </summary>
        public class cHiddenRecord : TypedDataRecord
        {
            internal Int32 leftValue;
            /// <summary>
            /// Default text for a new hidden field; Load overwrites it.
            /// </summary>
            internal String textValue = @"hidden text";
            internal Int32 topValue;

            public cHiddenRecord()
            {
            }

            public Int32 Left
            {
                get
                {
                    return leftValue;
                }
                set
                {
                    leftValue = value;
                    _modified = true;
                }
            }

            public String Text
            {
                get
                {
                    return textValue;
                }
                set
                {
                    textValue = value;
                    _modified = true;
                }
            }

            public Int32 Top
            {
                get
                {
                    return topValue;
                }
                set
                {
                    topValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads Left as an int, Text as a string, and Top as an int; the string sits between
            /// the two ints.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadIntegerField(reader, ref leftValue);
                LoadStringField(reader, ref textValue);
                LoadIntegerField(reader, ref topValue);
                _modified = false;
            }

            /// <summary>
            /// When dirty, writes left, text and top in Load's order and returns true; otherwise
            /// returns false.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateIntegerField(writer, leftValue);
                    UpdateStringField(writer, textValue);
                    UpdateIntegerField(writer, topValue);
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for a cHotSpot leaf: an image file name, a position and a select-all flag.
        /// </summary>
        public class cHotSpotRecord : TypedDataRecord
        {
            internal String imageFileValue = "";
            internal Int32 leftValue;
            internal Boolean selectAllValue;
            internal Int32 topValue;

            public cHotSpotRecord()
            {
            }

            public String ImageFile
            {
                get
                {
                    return imageFileValue;
                }
                set
                {
                    imageFileValue = value;
                    _modified = true;
                }
            }

            public Int32 Left
            {
                get
                {
                    return leftValue;
                }
                set
                {
                    leftValue = value;
                    _modified = true;
                }
            }

            public Boolean SelectAll
            {
                get
                {
                    return selectAllValue;
                }
                set
                {
                    selectAllValue = value;
                    _modified = true;
                }
            }

            public Int32 Top
            {
                get
                {
                    return topValue;
                }
                set
                {
                    topValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads ImageFile as a string, Left as an int, SelectAll as a boolean, and Top as an
            /// int.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadStringField(reader, ref imageFileValue);
                LoadIntegerField(reader, ref leftValue);
                LoadBooleanField(reader, ref selectAllValue);
                LoadIntegerField(reader, ref topValue);
                _modified = false;
            }

            /// <summary>
            /// Writes the four fields in Load's order when dirty; a clean record returns false.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateStringField(writer, imageFileValue);
                    UpdateIntegerField(writer, leftValue);
                    UpdateBooleanField(writer, selectAllValue);
                    UpdateIntegerField(writer, topValue);
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for a cHotSpotRegion leaf, holding only a rectangle: height, left, top and width.
        /// </summary>
        public class cHotSpotRegionRecord : TypedDataRecord
        {
            /// <summary>
            /// New regions are 100 by 100 at the origin, like a new cBevel.
            /// </summary>
            internal Int32 heightValue = 100;
            internal Int32 leftValue;
            internal Int32 topValue;
            internal Int32 widthValue = 100;

            public cHotSpotRegionRecord()
            {
            }

            public Int32 Height
            {
                get
                {
                    return heightValue;
                }
                set
                {
                    heightValue = value;
                    _modified = true;
                }
            }

            public Int32 Left
            {
                get
                {
                    return leftValue;
                }
                set
                {
                    leftValue = value;
                    _modified = true;
                }
            }

            public Int32 Top
            {
                get
                {
                    return topValue;
                }
                set
                {
                    topValue = value;
                    _modified = true;
                }
            }

            public Int32 Width
            {
                get
                {
                    return widthValue;
                }
                set
                {
                    widthValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads Height, Left, Top and Width, all as ints, so the stream holds exactly four
            /// integer fields in this order.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadIntegerField(reader, ref heightValue);
                LoadIntegerField(reader, ref leftValue);
                LoadIntegerField(reader, ref topValue);
                LoadIntegerField(reader, ref widthValue);
                _modified = false;
            }

            /// <summary>
            /// Writes the four ints in Load's order when dirty and returns true; otherwise returns
            /// false.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateIntegerField(writer, heightValue);
                    UpdateIntegerField(writer, leftValue);
                    UpdateIntegerField(writer, topValue);
                    UpdateIntegerField(writer, widthValue);
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for a cHTMLFile leaf: a display file, a separate print file, an alignment from
        /// ExamDB.HTMLAlignValues, and a position and size.
        /// </summary>
        public class cHTMLFileRecord : TypedDataRecord
        {
            /// <summary>
            /// New records are 150 by 150 at the origin, with alignment None and both file names
            /// empty.
            /// </summary>
            internal Int32 heightValue = 150;
            internal ExamDB.HTMLAlignValues htmlAlignValue = ExamDB.HTMLAlignValues.None;
            internal String htmlFileValue = "";
            internal Int32 leftValue;
            internal String printFileValue = "";
            internal Int32 topValue;
            internal Int32 widthValue = 150;

            public cHTMLFileRecord()
            {
            }

            public Int32 Height
            {
                get
                {
                    return heightValue;
                }
                set
                {
                    heightValue = value;
                    _modified = true;
                }
            }

            public ExamDB.HTMLAlignValues HTMLAlign
            {
                get
                {
                    return htmlAlignValue;
                }
                set
                {
                    htmlAlignValue = value;
                    _modified = true;
                }
            }

            public String HtmlFile
            {
                get
                {
                    return htmlFileValue;
                }
                set
                {
                    htmlFileValue = value;
                    _modified = true;
                }
            }

            public Int32 Left
            {
                get
                {
                    return leftValue;
                }
                set
                {
                    leftValue = value;
                    _modified = true;
                }
            }

            public String PrintFile
            {
                get
                {
                    return printFileValue;
                }
                set
                {
                    printFileValue = value;
                    _modified = true;
                }
            }

            public Int32 Top
            {
                get
                {
                    return topValue;
                }
                set
                {
                    topValue = value;
                    _modified = true;
                }
            }

            public Int32 Width
            {
                get
                {
                    return widthValue;
                }
                set
                {
                    widthValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads Height, the alignment as an int cast to its enum, HtmlFile as a string, Left,
            /// PrintFile as a string, Top and Width. An alignment int with no named member is kept
            /// as read.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadIntegerField(reader, ref heightValue);
                Int32 v = 0;
                LoadIntegerField(reader, ref v);
                htmlAlignValue = (ExamDB.HTMLAlignValues)v;
                LoadStringField(reader, ref htmlFileValue);
                LoadIntegerField(reader, ref leftValue);
                LoadStringField(reader, ref printFileValue);
                LoadIntegerField(reader, ref topValue);
                LoadIntegerField(reader, ref widthValue);
                _modified = false;
            }

            /// <summary>
            /// Writes the seven fields in Load's order, with the alignment converted to its int,
            /// when dirty; returns false without writing when clean.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateIntegerField(writer, heightValue);
                    UpdateIntegerField(writer, Convert.ToInt32(HTMLAlign));
                    UpdateStringField(writer, htmlFileValue);
                    UpdateIntegerField(writer, leftValue);
                    UpdateStringField(writer, printFileValue);
                    UpdateIntegerField(writer, topValue);
                    UpdateIntegerField(writer, widthValue);
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for a cImageButton leaf: a button caption, a window caption, and a position and
        /// size.
        /// </summary>
        public class cImageButtonRecord : TypedDataRecord
        {
            /// <summary>
            /// Both captions start with the same default text, and the button starts at 75 by 25.
            /// </summary>
            internal String buttonTextValue = @"Image Viewer";
            internal String formCaptionValue = @"Image Viewer";
            internal Int32 heightValue = 25;
            internal Int32 leftValue;
            internal Int32 topValue;
            internal Int32 widthValue = 75;

            public cImageButtonRecord()
            {
            }

            public String ButtonText
            {
                get
                {
                    return buttonTextValue;
                }
                set
                {
                    buttonTextValue = value;
                    _modified = true;
                }
            }

            public String FormCaption
            {
                get
                {
                    return formCaptionValue;
                }
                set
                {
                    formCaptionValue = value;
                    _modified = true;
                }
            }

            public Int32 Height
            {
                get
                {
                    return heightValue;
                }
                set
                {
                    heightValue = value;
                    _modified = true;
                }
            }

            public Int32 Left
            {
                get
                {
                    return leftValue;
                }
                set
                {
                    leftValue = value;
                    _modified = true;
                }
            }

            public Int32 Top
            {
                get
                {
                    return topValue;
                }
                set
                {
                    topValue = value;
                    _modified = true;
                }
            }

            public Int32 Width
            {
                get
                {
                    return widthValue;
                }
                set
                {
                    widthValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads ButtonText and FormCaption as strings, then Height, Left, Top and Width as
            /// ints.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadStringField(reader, ref buttonTextValue);
                LoadStringField(reader, ref formCaptionValue);
                LoadIntegerField(reader, ref heightValue);
                LoadIntegerField(reader, ref leftValue);
                LoadIntegerField(reader, ref topValue);
                LoadIntegerField(reader, ref widthValue);
                _modified = false;
            }

            /// <summary>
            /// Writes the two strings and four ints in Load's order when dirty and returns true; a
            /// clean record writes nothing.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateStringField(writer, buttonTextValue);
                    UpdateStringField(writer, formCaptionValue);
                    UpdateIntegerField(writer, heightValue);
                    UpdateIntegerField(writer, leftValue);
                    UpdateIntegerField(writer, topValue);
                    UpdateIntegerField(writer, widthValue);
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for a cImageLabel leaf: an image file name and a title, with no position.
        /// </summary>
        public class cImageLabelRecord : TypedDataRecord
        {
            internal String imageFileValue = "";
            internal String titleValue = "";

            public cImageLabelRecord()
            {
            }

            public String ImageFile
            {
                get
                {
                    return imageFileValue;
                }
                set
                {
                    imageFileValue = value;
                    _modified = true;
                }
            }

            public String Title
            {
                get
                {
                    return titleValue;
                }
                set
                {
                    titleValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads ImageFile then Title, both as strings; then clears the dirty flag.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadStringField(reader, ref imageFileValue);
                LoadStringField(reader, ref titleValue);
                _modified = false;
            }

            /// <summary>
            /// Writes the image file and the title when dirty and returns true; otherwise returns
            /// false.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateStringField(writer, imageFileValue);
                    UpdateStringField(writer, titleValue);
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for a cImage leaf: an image file name and a left and top position.
        /// </summary>
        public class cImageRecord : TypedDataRecord
        {
            internal String imageFileValue = "";
            internal Int32 leftValue;
            internal Int32 topValue;

            public cImageRecord()
            {
            }

            public String ImageFile
            {
                get
                {
                    return imageFileValue;
                }
                set
                {
                    imageFileValue = value;
                    _modified = true;
                }
            }

            public Int32 Left
            {
                get
                {
                    return leftValue;
                }
                set
                {
                    leftValue = value;
                    _modified = true;
                }
            }

            public Int32 Top
            {
                get
                {
                    return topValue;
                }
                set
                {
                    topValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads ImageFile as a string, then Left and Top as ints.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadStringField(reader, ref imageFileValue);
                LoadIntegerField(reader, ref leftValue);
                LoadIntegerField(reader, ref topValue);
                _modified = false;
            }

            /// <summary>
            /// Writes the three fields in Load's order when dirty; returns false when clean.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateStringField(writer, imageFileValue);
                    UpdateIntegerField(writer, leftValue);
                    UpdateIntegerField(writer, topValue);
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for a cItemNode leaf, holding one text string; same layout as cGroupNodeRecord.
        /// </summary>
        public class cItemNodeRecord : TypedDataRecord
        {
            internal String textValue = "";

            public cItemNodeRecord()
            {
            }

            public String Text
            {
                get
                {
                    return textValue;
                }
                set
                {
                    textValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads the text string and clears the dirty flag.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadStringField(reader, ref textValue);
                _modified = false;
            }

            /// <summary>
            /// Writes the text only when dirty, and reports whether it did.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateStringField(writer, textValue);
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for a cLabel leaf: a text with a position and size.
        /// </summary>
        public class cLabelRecord : TypedDataRecord
        {
            /// <summary>
            /// A new label is 675 wide and 16 high at Left 40, Top 20.
            /// </summary>
            internal Int32 heightValue = 16;
            internal Int32 leftValue = 40;
            internal String textValue = @"Label";
            internal Int32 topValue = 20;
            internal Int32 widthValue = 675;

            public cLabelRecord()
            {
            }

            public Int32 Height
            {
                get
                {
                    return heightValue;
                }
                set
                {
                    heightValue = value;
                    _modified = true;
                }
            }

            public Int32 Left
            {
                get
                {
                    return leftValue;
                }
                set
                {
                    leftValue = value;
                    _modified = true;
                }
            }

            public String Text
            {
                get
                {
                    return textValue;
                }
                set
                {
                    textValue = value;
                    _modified = true;
                }
            }

            public Int32 Top
            {
                get
                {
                    return topValue;
                }
                set
                {
                    topValue = value;
                    _modified = true;
                }
            }

            public Int32 Width
            {
                get
                {
                    return widthValue;
                }
                set
                {
                    widthValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads Height and Left as ints, Text as a string, then Top and Width as ints.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadIntegerField(reader, ref heightValue);
                LoadIntegerField(reader, ref leftValue);
                LoadStringField(reader, ref textValue);
                LoadIntegerField(reader, ref topValue);
                LoadIntegerField(reader, ref widthValue);
                _modified = false;
            }

            /// <summary>
            /// Writes the five fields in Load's order when dirty and returns true; a clean record
            /// writes nothing and returns false.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateIntegerField(writer, heightValue);
                    UpdateIntegerField(writer, leftValue);
                    UpdateStringField(writer, textValue);
                    UpdateIntegerField(writer, topValue);
                    UpdateIntegerField(writer, widthValue);
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for a cLaunchButton leaf: caption, file name, parameters, and a position and
        /// size. Its fields and stream order are the same as cAddOnRecord's.
        /// </summary>
        public class cLaunchButtonRecord : TypedDataRecord
        {
            /// <summary>
            /// A new button has a short default caption, empty file and parameters, and a size of
            /// 75 by 25 at the origin.
            /// </summary>
            internal String buttonTextValue = "Run";
            internal String fileNameValue = "";
            internal Int32 heightValue = 25;
            internal Int32 leftValue;
            internal String parametersValue = "";
            internal Int32 topValue;
            internal Int32 widthValue = 75;

            public cLaunchButtonRecord()
            {
            }

            public String ButtonText
            {
                get
                {
                    return buttonTextValue;
                }
                set
                {
                    buttonTextValue = value;
                    _modified = true;
                }
            }

            public String FileName
            {
                get
                {
                    return fileNameValue;
                }
                set
                {
                    fileNameValue = value;
                    _modified = true;
                }
            }

            public Int32 Height
            {
                get
                {
                    return heightValue;
                }
                set
                {
                    heightValue = value;
                    _modified = true;
                }
            }

            public Int32 Left
            {
                get
                {
                    return leftValue;
                }
                set
                {
                    leftValue = value;
                    _modified = true;
                }
            }

            public String Parameters
            {
                get
                {
                    return parametersValue;
                }
                set
                {
                    parametersValue = value;
                    _modified = true;
                }
            }

            public Int32 Top
            {
                get
                {
                    return topValue;
                }
                set
                {
                    topValue = value;
                    _modified = true;
                }
            }

            public Int32 Width
            {
                get
                {
                    return widthValue;
                }
                set
                {
                    widthValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads ButtonText and FileName as strings, Height and Left as ints, Parameters as a
            /// string, then Top and Width as ints.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadStringField(reader, ref buttonTextValue);
                LoadStringField(reader, ref fileNameValue);
                LoadIntegerField(reader, ref heightValue);
                LoadIntegerField(reader, ref leftValue);
                LoadStringField(reader, ref parametersValue);
                LoadIntegerField(reader, ref topValue);
                LoadIntegerField(reader, ref widthValue);
                _modified = false;
            }

            /// <summary>
            /// Writes the seven fields in Load's order when dirty and returns true; returns false
            /// otherwise.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateStringField(writer, buttonTextValue);
                    UpdateStringField(writer, fileNameValue);
                    UpdateIntegerField(writer, heightValue);
                    UpdateIntegerField(writer, leftValue);
                    UpdateStringField(writer, parametersValue);
                    UpdateIntegerField(writer, topValue);
                    UpdateIntegerField(writer, widthValue);
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for a cLegacy leaf: a button caption, a desktop string, a simulation string, and
        /// a position and size. It is cSimulationRecord's layout with Desktop added after
        /// ButtonText.
        /// </summary>
        public class cLegacyRecord : TypedDataRecord
        {
            internal String buttonTextValue = @"Question Solver";
            internal String desktopValue = "";
            internal Int32 heightValue = 25;
            /// <summary>
            /// A new button sits at Left 330, Top 150 and is 75 by 25, the same defaults as
            /// cSimulationRecord.
            /// </summary>
            internal Int32 leftValue = 330;
            internal String simulationValue = "";
            internal Int32 topValue = 150;
            internal Int32 widthValue = 75;

            public cLegacyRecord()
            {
            }

            public String ButtonText
            {
                get
                {
                    return buttonTextValue;
                }
                set
                {
                    buttonTextValue = value;
                    _modified = true;
                }
            }

            public String Desktop
            {
                get
                {
                    return desktopValue;
                }
                set
                {
                    desktopValue = value;
                    _modified = true;
                }
            }

            public Int32 Height
            {
                get
                {
                    return heightValue;
                }
                set
                {
                    heightValue = value;
                    _modified = true;
                }
            }

            public Int32 Left
            {
                get
                {
                    return leftValue;
                }
                set
                {
                    leftValue = value;
                    _modified = true;
                }
            }

            public String Simulation
            {
                get
                {
                    return simulationValue;
                }
                set
                {
                    simulationValue = value;
                    _modified = true;
                }
            }

            public Int32 Top
            {
                get
                {
                    return topValue;
                }
                set
                {
                    topValue = value;
                    _modified = true;
                }
            }

            public Int32 Width
            {
                get
                {
                    return widthValue;
                }
                set
                {
                    widthValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads ButtonText and Desktop as strings, Height and Left as ints, Simulation as a
            /// string, then Top and Width as ints.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadStringField(reader, ref buttonTextValue);
                LoadStringField(reader, ref desktopValue);
                LoadIntegerField(reader, ref heightValue);
                LoadIntegerField(reader, ref leftValue);
                LoadStringField(reader, ref simulationValue);
                LoadIntegerField(reader, ref topValue);
                LoadIntegerField(reader, ref widthValue);
                _modified = false;
            }

            /// <summary>
            /// Writes the seven fields in Load's order when dirty and returns true; a clean record
            /// writes nothing.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateStringField(writer, buttonTextValue);
                    UpdateStringField(writer, desktopValue);
                    UpdateIntegerField(writer, heightValue);
                    UpdateIntegerField(writer, leftValue);
                    UpdateStringField(writer, simulationValue);
                    UpdateIntegerField(writer, topValue);
                    UpdateIntegerField(writer, widthValue);
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for a cMCItem leaf: a checked flag and its text.
        /// </summary>
        public class cMCItemRecord : TypedDataRecord
        {
            internal Boolean checkedValue;
            internal String textValue = @"MC Item";

            public cMCItemRecord()
            {
            }

            public Boolean Checked
            {
                get
                {
                    return checkedValue;
                }
                set
                {
                    checkedValue = value;
                    _modified = true;
                }
            }

            public String Text
            {
                get
                {
                    return textValue;
                }
                set
                {
                    textValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads Checked as a boolean, then Text as a string.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadBooleanField(reader, ref checkedValue);
                LoadStringField(reader, ref textValue);
                _modified = false;
            }

            /// <summary>
            /// Writes the boolean and the text when dirty and returns true; otherwise returns
            /// false.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateBooleanField(writer, checkedValue);
                    UpdateStringField(writer, textValue);
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for a cMC leaf: a position and width, a MaxChecked flag, a type taken from
        /// ExamDB.MultipleChoiceTypeValues, and a Randomize flag.
        /// </summary>
        public class cMCRecord : TypedDataRecord
        {
            internal Int32 leftValue = 40;
            /// <summary>
            /// New records start with both flags true, type Single, at Left 40, Top 80, 675 wide.
            /// </summary>
            internal Boolean maxCheckedValue = true;
            internal ExamDB.MultipleChoiceTypeValues multipleChoiceTypeValue = ExamDB.MultipleChoiceTypeValues.Single;
            internal Boolean randomizeValue = true;
            internal Int32 topValue = 80;
            internal Int32 widthValue = 675;

            public cMCRecord()
            {
            }

            public Int32 Left
            {
                get
                {
                    return leftValue;
                }
                set
                {
                    leftValue = value;
                    _modified = true;
                }
            }

            public Boolean MaxChecked
            {
                get
                {
                    return maxCheckedValue;
                }
                set
                {
                    maxCheckedValue = value;
                    _modified = true;
                }
            }

            public ExamDB.MultipleChoiceTypeValues MultipleChoiceType
            {
                get
                {
                    return multipleChoiceTypeValue;
                }
                set
                {
                    multipleChoiceTypeValue = value;
                    _modified = true;
                }
            }

            public Boolean Randomize
            {
                get
                {
                    return randomizeValue;
                }
                set
                {
                    randomizeValue = value;
                    _modified = true;
                }
            }

            public Int32 Top
            {
                get
                {
                    return topValue;
                }
                set
                {
                    topValue = value;
                    _modified = true;
                }
            }

            public Int32 Width
            {
                get
                {
                    return widthValue;
                }
                set
                {
                    widthValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads Left as an int, MaxChecked as a boolean, the type as an int cast to its enum,
            /// Randomize as a boolean, then Top and Width. Booleans and ints alternate here, so a
            /// swapped pair in Update would misread every later field.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadIntegerField(reader, ref leftValue);
                LoadBooleanField(reader, ref maxCheckedValue);
                Int32 v = 0;
                LoadIntegerField(reader, ref v);
                multipleChoiceTypeValue = (ExamDB.MultipleChoiceTypeValues)v;
                LoadBooleanField(reader, ref randomizeValue);
                LoadIntegerField(reader, ref topValue);
                LoadIntegerField(reader, ref widthValue);
                _modified = false;
            }

            /// <summary>
            /// Writes the six fields in Load's order, with the type converted to its int, when
            /// dirty; returns false when clean.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateIntegerField(writer, leftValue);
                    UpdateBooleanField(writer, maxCheckedValue);
                    UpdateIntegerField(writer, Convert.ToInt32(MultipleChoiceType));
                    UpdateBooleanField(writer, randomizeValue);
                    UpdateIntegerField(writer, topValue);
                    UpdateIntegerField(writer, widthValue);
                    return true;
                }
                return false;
            }
            #endregion
        }

        /// <summary>
        /// Plain helper that only remembers the leaf it belongs to. Unlike the record classes it
        /// has no dirty flag and no Load or Update.
        /// </summary>
        public class CommonRecord
        {
            /// <summary>
            /// Set once by the constructor; ExamDBLeaf.Common passes the leaf itself.
            /// </summary>
            internal ExamDBLeaf owningLeaf;
            public CommonRecord(ExamDBLeaf leaf)
            {
                owningLeaf = leaf;
            }
        }

        /// <summary>
        /// Record for a cSACBox leaf: a text with a left and top position, the same layout as
        /// cHiddenRecord.
        /// </summary>
        public class cSACBoxRecord : TypedDataRecord
        {
            internal Int32 leftValue;
            internal String textValue = "";
            internal Int32 topValue = 0;

            public cSACBoxRecord()
            {
            }

            public Int32 Left
            {
                get
                {
                    return leftValue;
                }
                set
                {
                    leftValue = value;
                    _modified = true;
                }
            }

            public String Text
            {
                get
                {
                    return textValue;
                }
                set
                {
                    textValue = value;
                    _modified = true;
                }
            }

            public Int32 Top
            {
                get
                {
                    return topValue;
                }
                set
                {
                    topValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads Left as an int, Text as a string, and Top as an int.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadIntegerField(reader, ref leftValue);
                LoadStringField(reader, ref textValue);
                LoadIntegerField(reader, ref topValue);
                _modified = false;
            }

            /// <summary>
            /// Writes left, text and top in Load's order when dirty and returns true; otherwise
            /// returns false.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateIntegerField(writer, leftValue);
                    UpdateStringField(writer, textValue);
                    UpdateIntegerField(writer, topValue);
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for a cSACLink leaf: references to a source and a destination leaf, stored as
        /// leaf ids, plus a text and a position.
        /// </summary>
        public class cSACLinkRecord : TypedDataRecord
        {
            internal Int32 leftValue;
            /// <summary>
            /// Like DragZone in cDropZoneRecord, only LeafId of each Reference is stored; replacing
            /// a reference through its setter marks the record dirty, and changing its LeafId in
            /// place does not.
            /// </summary>
            internal Reference sourceBoxValue = new Reference();
            internal Reference destinationBoxValue = new Reference();
            internal String textValue = "";
            internal Int32 topValue;

            public cSACLinkRecord()
            {
            }

            public Reference SourceBox
            {
                get
                {
                    return sourceBoxValue;
                }
                set
                {
                    sourceBoxValue = value;
                    _modified = true;
                }
            }

            public Reference DestinationBox
            {
                get
                {
                    return destinationBoxValue;
                }
                set
                {
                    destinationBoxValue = value;
                    _modified = true;
                }
            }

            public Int32 Left
            {
                get
                {
                    return leftValue;
                }
                set
                {
                    leftValue = value;
                    _modified = true;
                }
            }

            public String Text
            {
                get
                {
                    return textValue;
                }
                set
                {
                    textValue = value;
                    _modified = true;
                }
            }

            public Int32 Top
            {
                get
                {
                    return topValue;
                }
                set
                {
                    topValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads the destination leaf id first, then Left, then the source leaf id, then Text
            /// as a string and Top. Destination comes before source in the stream, the opposite of
            /// the property order, so Update must keep this sequence.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadIntegerField(reader, ref destinationBoxValue.LeafId);
                LoadIntegerField(reader, ref leftValue);
                LoadIntegerField(reader, ref sourceBoxValue.LeafId);
                LoadStringField(reader, ref textValue);
                LoadIntegerField(reader, ref topValue);
                _modified = false;
            }

            /// <summary>
            /// Writes destination id, left, source id, text and top in Load's order when dirty and
            /// returns true; a clean record writes nothing.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateIntegerField(writer, destinationBoxValue.LeafId);
                    UpdateIntegerField(writer, leftValue);
                    UpdateIntegerField(writer, sourceBoxValue.LeafId);
                    UpdateStringField(writer, textValue);
                    UpdateIntegerField(writer, topValue);
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for a cSAC leaf: a box size, a connections string, a Direction flag, and the
        /// question text.
        /// </summary>
        public class cSACRecord : TypedDataRecord
        {
            /// <summary>
            /// New records have BoxSize 100, empty connections, Direction false and a default
            /// question text.
            /// </summary>
            internal Int32 boxSizeValue = 100;
            internal String connectionsValue = "";
            internal Boolean directionValue;
            internal String questionValue = @"SAC Item";

            public cSACRecord()
            {
            }

            public Int32 BoxSize
            {
                get
                {
                    return boxSizeValue;
                }
                set
                {
                    boxSizeValue = value;
                    _modified = true;
                }
            }

            public String Connections
            {
                get
                {
                    return connectionsValue;
                }
                set
                {
                    connectionsValue = value;
                    _modified = true;
                }
            }

            public Boolean Direction
            {
                get
                {
                    return directionValue;
                }
                set
                {
                    directionValue = value;
                    _modified = true;
                }
            }

            public String Question
            {
                get
                {
                    return questionValue;
                }
                set
                {
                    questionValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads BoxSize as an int, Connections as a string, Direction as a boolean, and
            /// Question as a string.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadIntegerField(reader, ref boxSizeValue);
                LoadStringField(reader, ref connectionsValue);
                LoadBooleanField(reader, ref directionValue);
                LoadStringField(reader, ref questionValue);
                _modified = false;
            }

            /// <summary>
            /// Writes the four fields in Load's order when dirty and returns true; otherwise
            /// returns false.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateIntegerField(writer, boxSizeValue);
                    UpdateStringField(writer, connectionsValue);
                    UpdateBooleanField(writer, directionValue);
                    UpdateStringField(writer, questionValue);
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for a cSequence leaf: position and size, left and right caption texts, an Ordered
        /// flag and a type from ExamDB.SequenceTypeValues.
        /// </summary>
        public class cSequenceRecord : TypedDataRecord
        {
            /// <summary>
            /// A new sequence is 675 by 200 at Left 40, Top 150, Ordered true and of type Dual.
            /// </summary>
            internal Int32 heightValue = 200;
            internal Int32 leftValue = 40;
            internal String leftTextValue = "";
            internal Boolean orderedValue = true;
            internal String rightTextValue = "";
            internal ExamDB.SequenceTypeValues sequenceTypeValue = ExamDB.SequenceTypeValues.Dual;
            internal Int32 topValue = 150;
            internal Int32 widthValue = 675;

            public cSequenceRecord()
            {
            }

            public Int32 Height
            {
                get
                {
                    return heightValue;
                }
                set
                {
                    heightValue = value;
                    _modified = true;
                }
            }

            public Int32 Left
            {
                get
                {
                    return leftValue;
                }
                set
                {
                    leftValue = value;
                    _modified = true;
                }
            }

            public String LeftText
            {
                get
                {
                    return leftTextValue;
                }
                set
                {
                    leftTextValue = value;
                    _modified = true;
                }
            }

            public Boolean Ordered
            {
                get
                {
                    return orderedValue;
                }
                set
                {
                    orderedValue = value;
                    _modified = true;
                }
            }

            public String RightText
            {
                get
                {
                    return rightTextValue;
                }
                set
                {
                    rightTextValue = value;
                    _modified = true;
                }
            }

            public ExamDB.SequenceTypeValues SequenceType
            {
                get
                {
                    return sequenceTypeValue;
                }
                set
                {
                    sequenceTypeValue = value;
                    _modified = true;
                }
            }

            public Int32 Top
            {
                get
                {
                    return topValue;
                }
                set
                {
                    topValue = value;
                    _modified = true;
                }
            }

            public Int32 Width
            {
                get
                {
                    return widthValue;
                }
                set
                {
                    widthValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads Height and Left as ints, LeftText as a string, Ordered as a boolean, RightText
            /// as a string, the sequence type as an int cast to its enum, then Top and Width.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadIntegerField(reader, ref heightValue);
                LoadIntegerField(reader, ref leftValue);
                LoadStringField(reader, ref leftTextValue);
                LoadBooleanField(reader, ref orderedValue);
                LoadStringField(reader, ref rightTextValue);
                Int32 v = 0;
                LoadIntegerField(reader, ref v);
                sequenceTypeValue = (ExamDB.SequenceTypeValues)v;
                LoadIntegerField(reader, ref topValue);
                LoadIntegerField(reader, ref widthValue);
                _modified = false;
            }

            /// <summary>
            /// Writes the eight fields in Load's order, with the type converted to its int, when
            /// dirty; returns false and writes nothing when clean.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateIntegerField(writer, heightValue);
                    UpdateIntegerField(writer, leftValue);
                    UpdateStringField(writer, leftTextValue);
                    UpdateBooleanField(writer, orderedValue);
                    UpdateStringField(writer, rightTextValue);
                    UpdateIntegerField(writer, Convert.ToInt32(SequenceType));
                    UpdateIntegerField(writer, topValue);
                    UpdateIntegerField(writer, widthValue);
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for a cSimulation leaf: a button caption, a simulation string, and a position and
        /// size.
        /// </summary>
        public class cSimulationRecord : TypedDataRecord
        {
            internal String buttonTextValue = @"Question Solver";
            internal Int32 heightValue = 25;
            internal Int32 leftValue = 330;
            internal String simulationValue = "";
            internal Int32 topValue = 150;
            internal Int32 widthValue = 75;

            public cSimulationRecord()
            {
            }

            public String ButtonText
            {
                get
                {
                    return buttonTextValue;
                }
                set
                {
                    buttonTextValue = value;
                    _modified = true;
                }
            }

            public Int32 Height
            {
                get
                {
                    return heightValue;
                }
                set
                {
                    heightValue = value;
                    _modified = true;
                }
            }

            public Int32 Left
            {
                get
                {
                    return leftValue;
                }
                set
                {
                    leftValue = value;
                    _modified = true;
                }
            }

            public String Simulation
            {
                get
                {
                    return simulationValue;
                }
                set
                {
                    simulationValue = value;
                    _modified = true;
                }
            }

            public Int32 Top
            {
                get
                {
                    return topValue;
                }
                set
                {
                    topValue = value;
                    _modified = true;
                }
            }

            public Int32 Width
            {
                get
                {
                    return widthValue;
                }
                set
                {
                    widthValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads ButtonText as a string, Height and Left as ints, Simulation as a string, then
            /// Top and Width as ints.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadStringField(reader, ref buttonTextValue);
                LoadIntegerField(reader, ref heightValue);
                LoadIntegerField(reader, ref leftValue);
                LoadStringField(reader, ref simulationValue);
                LoadIntegerField(reader, ref topValue);
                LoadIntegerField(reader, ref widthValue);
                _modified = false;
            }

            /// <summary>
            /// Writes the six fields in Load's order when dirty and returns true; returns false
            /// otherwise.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateStringField(writer, buttonTextValue);
                    UpdateIntegerField(writer, heightValue);
                    UpdateIntegerField(writer, leftValue);
                    UpdateStringField(writer, simulationValue);
                    UpdateIntegerField(writer, topValue);
                    UpdateIntegerField(writer, widthValue);
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for a cSpinEdit leaf: position and width, Min and Max bounds, and the current
        /// value. No setter checks Value against Min or Max, or Min against Max; any Int32 is
        /// stored as given.
        /// </summary>
        public class cSpinEditRecord : TypedDataRecord
        {
            internal Int32 leftValue = 40;
            /// <summary>
            /// Both bounds and the value start at 0, so a new spin edit has the range 0 to 0 with
            /// value 0.
            /// </summary>
            internal Int32 maxValue;
            internal Int32 minValue;
            internal Int32 topValue = 80;
            internal Int32 widthValue = 121;
            /// <summary>
            /// Backing field for the Value property; written last in the stream, after Width.
            /// </summary>
            internal Int32 valueValue;

            public cSpinEditRecord()
            {
            }

            public Int32 Left
            {
                get
                {
                    return leftValue;
                }
                set
                {
                    leftValue = value;
                    _modified = true;
                }
            }

            public Int32 Max
            {
                get
                {
                    return maxValue;
                }
                set
                {
                    maxValue = value;
                    _modified = true;
                }
            }

            public Int32 Min
            {
                get
                {
                    return minValue;
                }
                set
                {
                    minValue = value;
                    _modified = true;
                }
            }

            public Int32 Top
            {
                get
                {
                    return topValue;
                }
                set
                {
                    topValue = value;
                    _modified = true;
                }
            }

            public Int32 Width
            {
                get
                {
                    return widthValue;
                }
                set
                {
                    widthValue = value;
                    _modified = true;
                }
            }
            public Int32 Value
            {
                get
                {
                    return valueValue;
                }
                set
                {
                    valueValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads Left, Max, Min, Top, Width and Value, all as ints. Max is read before Min, so
            /// the stream holds the upper bound first.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadIntegerField(reader, ref leftValue);
                LoadIntegerField(reader, ref maxValue);
                LoadIntegerField(reader, ref minValue);
                LoadIntegerField(reader, ref topValue);
                LoadIntegerField(reader, ref widthValue);
                LoadIntegerField(reader, ref valueValue);
                _modified = false;
            }

            /// <summary>
            /// Writes the six ints in Load's order when dirty and returns true; a clean record
            /// writes nothing.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateIntegerField(writer, leftValue);
                    UpdateIntegerField(writer, maxValue);
                    UpdateIntegerField(writer, minValue);
                    UpdateIntegerField(writer, topValue);
                    UpdateIntegerField(writer, widthValue);
                    UpdateIntegerField(writer, valueValue);
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for a cTreeView leaf: position and size, a right-hand caption, and a ReuseAnswer
        /// flag.
        /// </summary>
        public class cTreeViewRecord : TypedDataRecord
        {
            internal Int32 heightValue = 200;
            internal Int32 leftValue = 40;
            internal String rightTextValue = "";
            /// <summary>
            /// New tree views have ReuseAnswer true and are 675 by 200 at Left 40, Top 150, like a
            /// new cSequence.
            /// </summary>
            internal Boolean reuseAnswerValue = true;
            internal Int32 topValue = 150;
            internal Int32 widthValue = 675;

            public cTreeViewRecord()
            {
            }

            public Int32 Height
            {
                get
                {
                    return heightValue;
                }
                set
                {
                    heightValue = value;
                    _modified = true;
                }
            }

            public Int32 Left
            {
                get
                {
                    return leftValue;
                }
                set
                {
                    leftValue = value;
                    _modified = true;
                }
            }

            public String RightText
            {
                get
                {
                    return rightTextValue;
                }
                set
                {
                    rightTextValue = value;
                    _modified = true;
                }
            }

            public Boolean ReuseAnswer
            {
                get
                {
                    return reuseAnswerValue;
                }
                set
                {
                    reuseAnswerValue = value;
                    _modified = true;
                }
            }

            public Int32 Top
            {
                get
                {
                    return topValue;
                }
                set
                {
                    topValue = value;
                    _modified = true;
                }
            }

            public Int32 Width
            {
                get
                {
                    return widthValue;
                }
                set
                {
                    widthValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads Height and Left as ints, RightText as a string, ReuseAnswer as a boolean, then
            /// Top and Width as ints.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadIntegerField(reader, ref heightValue);
                LoadIntegerField(reader, ref leftValue);
                LoadStringField(reader, ref rightTextValue);
                LoadBooleanField(reader, ref reuseAnswerValue);
                LoadIntegerField(reader, ref topValue);
                LoadIntegerField(reader, ref widthValue);
                _modified = false;
            }

            /// <summary>
            /// Writes the six fields in Load's order when dirty and returns true; otherwise returns
            /// false.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateIntegerField(writer, heightValue);
                    UpdateIntegerField(writer, leftValue);
                    UpdateStringField(writer, rightTextValue);
                    UpdateBooleanField(writer, reuseAnswerValue);
                    UpdateIntegerField(writer, topValue);
                    UpdateIntegerField(writer, widthValue);
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for an ExamFile leaf: an exam name and a question total.
        /// </summary>
        public class ExamFileRecord : TypedDataRecord
        {
            /// <summary>
            /// Declared first but stored second; Load and Update handle the name before the total.
            /// </summary>
            internal Int32 totalQuestionsValue;
            internal String examNameValue = "";

            public ExamFileRecord()
            {
            }

            public String ExamName
            {
                get
                {
                    return examNameValue;
                }
                set
                {
                    examNameValue = value;
                    _modified = true;
                }
            }

            public Int32 TotalNumberQuestions
            {
                get
                {
                    return totalQuestionsValue;
                }
                set
                {
                    totalQuestionsValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads ExamName as a string, then TotalNumberQuestions as an int.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadStringField(reader, ref examNameValue);
                LoadIntegerField(reader, ref totalQuestionsValue);
                _modified = false;
            }

            /// <summary>
            /// Writes the name and total in Load's order when dirty and returns true; returns false
            /// when clean.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateStringField(writer, examNameValue);
                    UpdateIntegerField(writer, totalQuestionsValue);
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for a Header leaf, holding one description string with the same layout as
        /// ObjectiveRecord and CaseStudyRecord.
        /// </summary>
        public class HeaderRecord : TypedDataRecord
        {
            internal String descriptionValue = @"";

            public HeaderRecord()
            {
            }

            public String Description
            {
                get
                {
                    return descriptionValue;
                }
                set
                {
                    descriptionValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads the description string and clears the dirty flag.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadStringField(reader, ref descriptionValue);
                _modified = false;
            }

            /// <summary>
            /// Writes the description only when dirty, and reports whether it did.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateStringField(writer, descriptionValue);
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for a KeyValue leaf: a key string and a value string.
        /// </summary>
        public class KeyValueRecord : TypedDataRecord
        {
            /// <summary>
            /// Despite its name, keyValue holds the key and valueText holds the value; the Key and
            /// Value properties map to them in that way.
            /// </summary>
            internal String keyValue = "";
            internal String valueText = "";

            public KeyValueRecord()
            {
            }

            public String Key
            {
                get
                {
                    return keyValue;
                }
                set
                {
                    keyValue = value;
                    _modified = true;
                }
            }

            public String Value
            {
                get
                {
                    return valueText;
                }
                set
                {
                    valueText = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads the key string first, then the value string.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadStringField(reader, ref keyValue);
                LoadStringField(reader, ref valueText);
                _modified = false;
            }

            /// <summary>
            /// Writes key then value when dirty and returns true; otherwise returns false.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateStringField(writer, keyValue);
                    UpdateStringField(writer, valueText);
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for a NoPrintReport leaf, with no fields; its stream content is empty.
        /// </summary>
        public class NoPrintReportRecord : TypedDataRecord
        {

            public NoPrintReportRecord()
            {
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads nothing from the stream, so the reader's position is unchanged, and only
            /// clears the dirty flag.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                _modified = false;
            }

            /// <summary>
            /// Writes nothing. Because this class has no setters, it returns true only if code
            /// outside the class sets _modified, and even then it writes zero bytes.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for an Objective leaf, holding one description string.
        /// </summary>
        public class ObjectiveRecord : TypedDataRecord
        {
            internal String descriptionValue = @"";

            public ObjectiveRecord()
            {
            }

            public String Description
            {
                get
                {
                    return descriptionValue;
                }
                set
                {
                    descriptionValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads the description string and clears the dirty flag.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadStringField(reader, ref descriptionValue);
                _modified = false;
            }

            /// <summary>
            /// Writes the description only when dirty, and reports whether it did.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateStringField(writer, descriptionValue);
                    return true;
                }
                return false;
            }
            #endregion
        }

        /// <summary>
        /// Record for an Objectives leaf, with no fields; it reads and writes nothing.
        /// </summary>
        public class ObjectivesRecord : TypedDataRecord
        {

            public ObjectivesRecord()
            {
            }
            #region Load & Update Methods

            /// <summary>
            /// Consumes no bytes from the reader and only clears the dirty flag.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                _modified = false;
            }

            /// <summary>
            /// Returns the dirty flag without writing; no member of this class sets the flag.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for a PartialScoring leaf, with no fields; it reads and writes nothing.
        /// </summary>
        public class PartialScoringRecord : TypedDataRecord
        {

            public PartialScoringRecord()
            {
            }
            #region Load & Update Methods

            /// <summary>
            /// Consumes no bytes from the reader and only clears the dirty flag.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                _modified = false;
            }

            /// <summary>
            /// Returns the dirty flag without writing; no member of this class sets the flag.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Exam-wide settings: navigation, weighting, title, mode, passing percentage, feedback and
        /// display flags, question randomizing, report analysis, timing, and a question total.
        /// Update writes all of them whenever any one has changed.
        /// </summary>
        public class PropertiesRecord : TypedDataRecord
        {
            /// <summary>
            /// The initializers are the settings of a new exam: most flags on, Timed off, a weight
            /// of 1, a passing percentage of 100 and all time parts 0. Load replaces every one of
            /// them.
            /// </summary>
            internal Boolean biDirectionNavigationValue = true;
            internal Int32 defaultQuestionWeightValue = 1;
            internal ExamDB.ExamModeValues examModeValue = ExamDB.ExamModeValues.TestModewithFeedback;
            internal String examTitleValue = @"Rad Tech 2006 Examination - Sample";
            /// <summary>
            /// Stored as any Int32; no setter limits it to 0 to 100.
            /// </summary>
            internal Int32 passingPercentValue = 100;
            internal Boolean printFeedbackValue = true;
            internal Boolean randomizeQuestionsValue = true;
            internal ExamDB.ReportAnalysisValues reportAnalysisValue = ExamDB.ReportAnalysisValues.HeadersandObjectives;
            internal Boolean showExplanationsValue = true;
            internal Boolean showReferencesValue = true;
            internal Boolean showObjectivesValue = true;
            internal Boolean showIntroductionScreenValue = true;
            internal Boolean timedValue;
            /// <summary>
            /// Like the time warning fields below, the limit is held as separate hours, minutes and
            /// seconds with no carrying between them; 0 hours, 75 minutes, 0 seconds stays as
            /// given.
            /// </summary>
            internal Int32 timeLimitHoursValue;
            internal Int32 timeLimitMinutesValue;
            internal Int32 timeLimitSecondsValue = 0;
            internal Int32 timeWarningHoursValue;
            internal Int32 timeWarningMinutesValue;
            internal Int32 timeWarningSecondsValue = 0;
            internal String timeWarningAudioValue = "";
            internal Int32 totalQuestionsValue = 0;
            public PropertiesRecord()
            {
            }
            public Boolean BiDirectionNavigation
            {
                get
                {
                    return biDirectionNavigationValue;
                }
                set
                {
                    biDirectionNavigationValue = value;
                    _modified = true;
                }
            }

            public Int32 DefaultQuestionWeight
            {
                get
                {
                    return defaultQuestionWeightValue;
                }
                set
                {
                    defaultQuestionWeightValue = value;
                    _modified = true;
                }
            }

            public String ExamTitle
            {
                get
                {
                    return examTitleValue;
                }
                set
                {
                    examTitleValue = value;
                    _modified = true;
                }
            }

            public ExamDB.ExamModeValues ExamMode
            {
                get
                {
                    return examModeValue;
                }
                set
                {
                    examModeValue = value;
                    _modified = true;
                }
            }

            public Int32 PassingPercent
            {
                get
                {
                    return passingPercentValue;
                }
                set
                {
                    passingPercentValue = value;
                    _modified = true;
                }
            }

            public Boolean PrintFeedback
            {
                get
                {
                    return printFeedbackValue;
                }
                set
                {
                    printFeedbackValue = value;
                    _modified = true;
                }
            }

            public Boolean RandomizeQuestions
            {
                get
                {
                    return randomizeQuestionsValue;
                }
                set
                {
                    randomizeQuestionsValue = value;
                    _modified = true;
                }
            }

            public ExamDB.ReportAnalysisValues ReportAnalysis
            {
                get
                {
                    return reportAnalysisValue;
                }
                set
                {
                    reportAnalysisValue = value;
                    _modified = true;
                }
            }

            public Boolean ShowExplanations
            {
                get
                {
                    return showExplanationsValue;
                }
                set
                {
                    showExplanationsValue = value;
                    _modified = true;
                }
            }

            public Boolean ShowObjectives
            {
                get
                {
                    return showObjectivesValue;
                }
                set
                {
                    showObjectivesValue = value;
                    _modified = true;
                }
            }

            public Boolean ShowIntroductionScreen
            {
                get
                {
                    return showIntroductionScreenValue;
                }
                set
                {
                    showIntroductionScreenValue = value;
                    _modified = true;
                }
            }

            public Boolean ShowReferences
            {
                get
                {
                    return showReferencesValue;
                }
                set
                {
                    showReferencesValue = value;
                    _modified = true;
                }
            }

            public Boolean Timed
            {
                get
                {
                    return timedValue;
                }
                set
                {
                    timedValue = value;
                    _modified = true;
                }
            }

            public Int32 TimeLimitHours
            {
                get
                {
                    return timeLimitHoursValue;
                }
                set
                {
                    timeLimitHoursValue = value;
                    _modified = true;
                }
            }

            public Int32 TimeLimitMinutes
            {
                get
                {
                    return timeLimitMinutesValue;
                }
                set
                {
                    timeLimitMinutesValue = value;
                    _modified = true;
                }
            }

            public Int32 TimeLimitSeconds
            {
                get
                {
                    return timeLimitSecondsValue;
                }
                set
                {
                    timeLimitSecondsValue = value;
                    _modified = true;
                }
            }

            public Int32 TimeWarningHours
            {
                get
                {
                    return timeWarningHoursValue;
                }
                set
                {
                    timeWarningHoursValue = value;
                    _modified = true;
                }
            }

            public Int32 TimeWarningMinutes
            {
                get
                {
                    return timeWarningMinutesValue;
                }
                set
                {
                    timeWarningMinutesValue = value;
                    _modified = true;
                }
            }

            public Int32 TimeWarningSeconds
            {
                get
                {
                    return timeWarningSecondsValue;
                }
                set
                {
                    timeWarningSecondsValue = value;
                    _modified = true;
                }
            }
            public String TimeWarningAudio
            {
                get
                {
                    return timeWarningAudioValue;
                }
                set
                {
                    timeWarningAudioValue = value;
                    _modified = true;
                }
            }
            public Int32 TotalNumberQuestions
            {
                get
                {
                    return totalQuestionsValue;
                }
                set
                {
                    totalQuestionsValue = value;
                    _modified = true;
                }
            }

            #region Load & Update Methods

            /// <summary>
            /// Reads twenty-one fields in a fixed order, which Update must match exactly. The order
            /// is: BiDirectionNavigation; DefaultQuestionWeight; ExamTitle; the exam mode as an
            /// int; PassingPercent; PrintFeedback; RandomizeQuestions; report analysis as an int;
            /// then the flags for explanations, objectives, introduction screen, references and
            /// Timed; six time ints; TimeWarningAudio; and TotalNumberQuestions.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadBooleanField(reader, ref biDirectionNavigationValue);
                LoadIntegerField(reader, ref defaultQuestionWeightValue);
                LoadStringField(reader, ref examTitleValue);
                Int32 v = 0;
                LoadIntegerField(reader, ref v);
                examModeValue = (ExamDB.ExamModeValues)v;
                LoadIntegerField(reader, ref passingPercentValue);
                LoadBooleanField(reader, ref printFeedbackValue);
                LoadBooleanField(reader, ref randomizeQuestionsValue);

                // A second local holds the raw report-analysis int, because enum fields cannot be
                // passed by reference to LoadIntegerField.
                Int32 av = 0;
                LoadIntegerField(reader, ref av);
                reportAnalysisValue = (ExamDB.ReportAnalysisValues)av;
                LoadBooleanField(reader, ref showExplanationsValue);
                // Objectives and the introduction screen come before references in the stream,
                // which differs from the order the fields are declared in; keep Update in this
                // same order.
                LoadBooleanField(reader, ref showObjectivesValue);
                LoadBooleanField(reader, ref showIntroductionScreenValue);
                LoadBooleanField(reader, ref showReferencesValue);
                LoadBooleanField(reader, ref timedValue);
                LoadIntegerField(reader, ref timeLimitHoursValue);
                LoadIntegerField(reader, ref timeLimitMinutesValue);
                LoadIntegerField(reader, ref timeLimitSecondsValue);
                LoadIntegerField(reader, ref timeWarningHoursValue);
                LoadIntegerField(reader, ref timeWarningMinutesValue);
                LoadIntegerField(reader, ref timeWarningSecondsValue);
                LoadStringField(reader, ref timeWarningAudioValue);
                LoadIntegerField(reader, ref totalQuestionsValue);
                _modified = false;
            }

            /// <summary>
            /// Writes the twenty-one fields in Load's order when dirty, with both enums converted
            /// to ints, and returns true; a clean record writes nothing and returns false.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateBooleanField(writer, biDirectionNavigationValue);
                    UpdateIntegerField(writer, defaultQuestionWeightValue);
                    UpdateStringField(writer, examTitleValue);
                    UpdateIntegerField(writer, Convert.ToInt32(ExamMode));
                    UpdateIntegerField(writer, passingPercentValue);
                    UpdateBooleanField(writer, printFeedbackValue);
                    UpdateBooleanField(writer, randomizeQuestionsValue);
                    UpdateIntegerField(writer, Convert.ToInt32(ReportAnalysis));
                    UpdateBooleanField(writer, showExplanationsValue);
                    UpdateBooleanField(writer, showObjectivesValue);
                    UpdateBooleanField(writer, showIntroductionScreenValue);
                    UpdateBooleanField(writer, showReferencesValue);
                    UpdateBooleanField(writer, timedValue);
                    UpdateIntegerField(writer, timeLimitHoursValue);
                    UpdateIntegerField(writer, timeLimitMinutesValue);
                    UpdateIntegerField(writer, timeLimitSecondsValue);
                    UpdateIntegerField(writer, timeWarningHoursValue);
                    UpdateIntegerField(writer, timeWarningMinutesValue);
                    UpdateIntegerField(writer, timeWarningSecondsValue);
                    UpdateStringField(writer, timeWarningAudioValue);
                    UpdateIntegerField(writer, totalQuestionsValue);
                    
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for a Question leaf: description, explanation, a height, a reference to an
        /// objective leaf, a question type from ExamDB.QuestionTypeValues, a reference text and a
        /// weight.
        /// </summary>
        public class QuestionRecord : TypedDataRecord
        {
            internal String descriptionValue = @"Description";
            internal String explanationValue = "";
            internal Int32 heightValue = 472;
            /// <summary>
            /// Only the LeafId of this Reference is stored. Assigning the ObjectiveID property
            /// marks the record dirty; changing LeafId in place does not.
            /// </summary>
            internal Reference objectiveIdValue = new Reference();
            /// <summary>
            /// A new question starts as type Sequence with weight 1 and height 472.
            /// </summary>
            internal ExamDB.QuestionTypeValues questionTypeValue = ExamDB.QuestionTypeValues.Sequence;
            internal String referenceValue = "";
            internal Int32 weightValue = 1;

            public QuestionRecord()
            {
            }

            public String Description
            {
                get
                {
                    return descriptionValue;
                }
                set
                {
                    descriptionValue = value;
                    _modified = true;
                }
            }

            public String Explanation
            {
                get
                {
                    return explanationValue;
                }
                set
                {
                    explanationValue = value;
                    _modified = true;
                }
            }

            public Int32 Height
            {
                get
                {
                    return heightValue;
                }
                set
                {
                    heightValue = value;
                    _modified = true;
                }
            }

            public Reference ObjectiveID
            {
                get
                {
                    return objectiveIdValue;
                }
                set
                {
                    objectiveIdValue = value;
                    _modified = true;
                }
            }

            public ExamDB.QuestionTypeValues QuestionType
            {
                get
                {
                    return questionTypeValue;
                }
                set
                {
                    questionTypeValue = value;
                    _modified = true;
                }
            }

            /// <summary>
            /// The Reference property is a plain string, not the Reference type that ObjectiveID
            /// uses.
            /// </summary>
            public String Reference
            {
                get
                {
                    return referenceValue;
                }
                set
                {
                    referenceValue = value;
                    _modified = true;
                }
            }

            public Int32 Weight
            {
                get
                {
                    return weightValue;
                }
                set
                {
                    weightValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads Description and Explanation as strings, then Height, the objective leaf id,
            /// and the question type as an int cast to its enum, then Reference as a string and
            /// Weight as an int.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadStringField(reader, ref descriptionValue);
                LoadStringField(reader, ref explanationValue);
                LoadIntegerField(reader, ref heightValue);
                LoadIntegerField(reader, ref objectiveIdValue.LeafId);
                Int32 v = 0;
                LoadIntegerField(reader, ref v);
                questionTypeValue = (ExamDB.QuestionTypeValues)v;
                LoadStringField(reader, ref referenceValue);
                LoadIntegerField(reader, ref weightValue);
                _modified = false;
            }

            /// <summary>
            /// Writes the seven fields in Load's order, with the objective as its leaf id and the
            /// type as its int, when dirty; returns false when clean.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateStringField(writer, descriptionValue);
                    UpdateStringField(writer, explanationValue);
                    UpdateIntegerField(writer, heightValue);
                    UpdateIntegerField(writer, objectiveIdValue.LeafId);
                    UpdateIntegerField(writer, Convert.ToInt32(QuestionType));
                    UpdateStringField(writer, referenceValue);
                    UpdateIntegerField(writer, weightValue);
                    return true;
                }
                return false;
            }
            #endregion
        }


        /// <summary>
        /// Record for a Questions leaf, with no fields; it reads and writes nothing.
        /// </summary>
        public class QuestionsRecord : TypedDataRecord
        {

            public QuestionsRecord()
            {
            }
            #region Load & Update Methods

            /// <summary>
            /// Consumes no bytes from the reader and only clears the dirty flag.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                _modified = false;
            }

            /// <summary>
            /// Returns the dirty flag without writing; no member of this class sets the flag.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    return true;
                }
                return false;
            }
            #endregion
        }
        /// <summary>
        /// Record for a SelectedQuestion leaf: an ID and an include or exclude status, laid out
        /// like the first two fields of CaseQuestionRecord.
        /// </summary>
        public class SelectedQuestionRecord : TypedDataRecord
        {
            internal Int32 idValue;
            /// <summary>
            /// New records start as Exclude until Load or the Status setter changes them.
            /// </summary>
            internal ExamDB.StatusValues statusValue = ExamDB.StatusValues.Exclude;

            public SelectedQuestionRecord()
            {
            }

            public Int32 ID
            {
                get
                {
                    return idValue;
                }
                set
                {
                    idValue = value;
                    _modified = true;
                }
            }

            public ExamDB.StatusValues Status
            {
                get
                {
                    return statusValue;
                }
                set
                {
                    statusValue = value;
                    _modified = true;
                }
            }
            #region Load & Update Methods

            /// <summary>
            /// Reads the ID as an int, then the status as an int cast to ExamDB.StatusValues. An
            /// int with no named status is kept as read.
            /// </summary>
            public override void Load(BinaryReader reader)
            {
                LoadIntegerField(reader, ref idValue);
                Int32 v = 0;
                LoadIntegerField(reader, ref v);
                statusValue = (ExamDB.StatusValues)v;
                _modified = false;
            }

            /// <summary>
            /// Writes the ID and the status int in Load's order when dirty and returns true;
            /// otherwise returns false.
            /// </summary>
            public override Boolean Update(BinaryWriter writer)
            {
                if(_modified)
                {
                    UpdateIntegerField(writer, idValue);
                    UpdateIntegerField(writer, Convert.ToInt32(Status));
                    return true;
                }
                return false;
            }
            #endregion
        }
        #endregion
    }
}
