using System;

namespace Belveza.Runtime.Wrappers.ELOIndexServerBS
{
    /// <summary>How the XPO wrapper treats the database schema when it connects.</summary>
    [Flags]
    public enum SchemaUpdateMode
    {
        /// <summary>Missing tables and columns are created.</summary>
        None = 0,
        NoSchemaUpdate = 1,
        NoSchemaUpdateWithStoredProcedures = 2
    }

    /// <summary>
    /// Kind of workflow, by the wftype stored in workflowhead: 0 template, 1 active instance, 2 finished instance.
    /// The other names are the callers' synonyms of these three.
    /// </summary>
    public enum WorkflowType
    {
        Template = 0,
        WorkflowTemplate = Template,
        ProcessTemplate = Template,
        StandardWorkflow = Template,
        Instance = 1,
        ActiveWorkflowInstance = Instance,
        FlowchartWorkflow = Instance,
        REP = Instance,
        CompletedInstance = 2,
        CompletedWorkflowInstance = CompletedInstance,
        AdHoc = CompletedInstance
    }

    /// <summary>Type of a workflow node as stored in wf_node_type; 0 (SearchOrOR, a node without condition) is the plain (user)
    /// node that is activated and waits until it is confirmed.</summary>
    public enum WorkflowNodeType
    {
        SearchOrOR = 0,
        End = 1,
        Condition = 2,
        SearchAnd = 4,
        CopyObject = 5
    }

    public enum LinkMode
    {
        /// <summary>Links from one entry to each of the others.</summary>
        LM_GENERAL = 0,
        /// <summary>Links every entry of the set with every other.</summary>
        LM_CROSS = 1
    }

    [Flags]
    public enum ReadNodeFlags
    {
        None = 0,
        ReturnDocuments = 1,
        ReturnAspects = 2
    }

    /// <summary>What GetDocumentPath is given (object or document id) and which file of the document it looks for.</summary>
    [Flags]
    public enum GetDocumentPathFlags
    {
        Default = 0,
        ObjectId = 1,
        DocumentId = 2,
        Preview = 4,
        Thumbnail = 8,
        FullText = 16,
        MustExist = 32
    }

    [Flags]
    public enum StoreCapabilities
    {
        Keywords = 1,
        MultipleVersions = 2,
        Reminders = 4,
        Notes = 8,
        Transitions = 16,
        QuickLinks = 32,
        Checkout = 64,
        ObjectLocking = 128,
        FulltextQueryMode = 256,
        SDS = 512,
        MultikeyOwn = 1024
    }

    /// <summary>Where a mask keeps its index values (docmasks.dataorg).</summary>
    public enum DocMaskDataOrg
    {
        /// <summary>In objkeys rows.</summary>
        Compound = 0,
        /// <summary>In the mask's own table keywording_&lt;maskno&gt;.</summary>
        Database = 1,
        DM_ORG_ASPECT = 2,
        DM_ORG_ASPECT_ONLY = 3
    }

    /// <summary>Bits of docmasks.maskflags.</summary>
    [Flags]
    public enum DocMaskFlags
    {
        DOCSORD = 8,
        SEARCHSORD = 16,
        FOLDSORD = 0x400000
    }

    /// <summary>Type of a mask line: the stored linetype plus 3000.</summary>
    public enum LineType
    {
        Text = 3000,
        Date = 3001,
        Numeric = 3002,
        Decimal = 3003,
        Picklist = 3004,
        DateTimePicker = 3005,
        TimePicker = 3006
    }

    /// <summary>
    /// Type of an aspect line: the stored linetype plus 3000 (the ALT names, numbered like <see cref="LineType"/>),
    /// and the value types the index value conversion names (WSAL, ESAL).
    /// </summary>
    public enum AspectLineType
    {
        ALTDATE = 3001,
        ALTNUMBER = 3002,
        ALTBOOL = 3010,
        ALTMULTICHOICE = 3011,
        ALTGROUP = 3012,
        WSALDATE = 1,
        WSALDATETIME = 2,
        WSALINTEGER = 3,
        WSALFLOAT = 4,
        WSALDOUBLE = 5,
        WSALMONEY = 6,
        WSALTIME = 7,
        ESALDATE = 8,
        ESALPLAINTEXT = 9,
        ESALCURRENCY = 10
    }

    /// <summary>utype of a userdata record.</summary>
    public enum UserType
    {
        ELOUser = 1,
        ELOGroup = 2
    }

    /// <summary>elodmdocs.ftstatus; 0 not indexed, 1 indexed.</summary>
    public enum DocFTStatus
    {
        FTIndexError = 2,
        FileNotFound = 3
    }

    /// <summary>elodmdocs.previewstatus; 0 none, 1 generated.</summary>
    public enum DocPreviewStatus
    {
        SuccessWithErrors = 2,
        GenerationError = 3
    }

    /// <summary>elodmdocs.thumbnailstatus; 0 none, 1 generated.</summary>
    public enum DocThumbnailStatus
    {
        SuccessWithErrors = 2,
        GenerationError = 3
    }

    /// <summary>ELO's sort order codes (e.g. 1001); callers pass them on as numbers.</summary>
    public enum SortOrder
    {
    }

    /// <summary>Kind of ELO config file; callers pass it on as a number.</summary>
    public enum ConfigFileType
    {
    }
}

namespace Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects
{
    /// <summary>Which optional seed data a new or opened archive gets. (In Objects: the wrapper's main piece imports only that.)</summary>
    [Flags]
    public enum SeedBehaviour
    {
        None = 0,
        Confidentiality = 1,
        EmailMask = 2,
        UserMask = 4,
        All = Confidentiality | EmailMask | UserMask
    }
}
