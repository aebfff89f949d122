/*
 * Defines two int-backed enumerations of fixed numeric codes: definition record kinds numbered 100
 * to 125, and field data types numbered 0 to 13.
 */
namespace DalviLin.Legacy.TreeData
{
    /// <summary>
    /// Each member has an explicit value, from 100 up to 125 with no gaps, so renumbering a member
    /// changes what casts to and from int produce.
    /// </summary>
    public enum DefRecordTypes : int
    {
        Record = 100,

        RecIcon = 101,

        Constraints = 102,

        ComboList = 103,

        Default = 104,

        Image = 105,

        ImageList = 106,

        Mask = 107,

        MinMax = 108,

        Size = 109,

        Icon = 110,

        Dependancy = 111,

        Warning = 112,

        Description = 113,

        FriendlyName = 114,

        AboutRec = 115,

        CanBeDefaultRec = 116,

        AboutField = 117,

        MaxLength = 118,

        Plugins = 119,

        EvalPathField = 120,

        ReferentDB = 121,

        RefRecTypeLimits = 122,

        RefPrompt = 123,

        BidiRefFieldLimits = 124,

        CommonField = 125,
    }

    /// <summary>
    /// Blob holds 0, so default(FieldTypes) and an uninitialized field of this type read as Blob.
    /// </summary>
    public enum FieldTypes : int
    {
        Blob = 0,

        Boolean = 1,

        Date = 2,

        DateTime = 3,

        Enumerated = 4,

        Image = 5,

        ImageIndex = 6,

        Integer = 7,

        Real = 8,

        Reference = 9,

        String = 10,

        Time = 11,

        WideString = 12,

        BidiReference = 13,
    }
}
