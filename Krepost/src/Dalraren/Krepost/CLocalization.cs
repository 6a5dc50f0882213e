namespace Dalraren.Krepost
{
    /// <summary>
    /// Texts of the wizard's first pages.
    /// </summary>
    public static class CLocalization
    {
        public static string STR_Page01FormStatusMessage = "Krepost moves a Visual SourceSafe database into Subversion.";
        public static string STR_Page05FormTitle = "Welcome";
        public static string STR_Page05FormSubTitle = "This wizard exports the history of a SourceSafe database into packages, then commits them to Subversion.";
        public static string STR_Page07FormTitle = "Work folder";
        public static string STR_Page07FormSubTitle = "Choose the folder that holds the packages.";
        public static string STR_Page08Error1 = "This folder does not exist.";
        /// <summary>
        /// Built once, when the class is first used, from CConstants.ARCHIVE_BASE, so changing that
        /// prefix also changes this message.
        /// </summary>
        public static string STR_Page08Error2 = "The work folder cannot lie in " + CConstants.ARCHIVE_BASE + ".";
        public static string STR_Page09FormTitle = "Existing packages";
        public static string STR_Page09FormSubTitle = "The work folder already holds packages.";
        public static string STR_Page09FormStatusMessage = "Import them with Next, or delete them and export again.";
        public static string STR_Page09TDeleteCaption = "Delete packages";
        public static string STR_Page10FormTitle = "Connect to SourceSafe";
        public static string STR_Page10FormSubTitle = "Choose the srcsafe.ini of the database and give a SourceSafe user.";
        public static string STR_Page10NoFile = "The srcsafe.ini file was not found.";
        public static string STR_Page10PleaseWait = "Opening the database, please wait...";
        public static string STR_Page10TitleSrcSafeIni = "Choose the srcsafe.ini of the SourceSafe database";
        public static string STR_WizardPage10_VSSInitializeError = "The SourceSafe database could not be opened.";
    }

    public static class CConstants
    {
        /// <summary>
        /// Folders under this prefix are refused as the work folder.
        /// </summary>
        public static string ARCHIVE_BASE = @"C:\Program Files";
        /// <summary>
        /// Same text as STR_Page07FormSubTitle in CLocalization; changing one does not change the
        /// other.
        /// </summary>
        public static string COMMON_SOURCE_FOLDER = "Choose the folder that holds the packages.";
        public static string FILE_ARCHIVE_NODIR = "The work folder does not exist.";
        /// <summary>
        /// The package files in the work folder, as the import reads them.
        /// </summary>
        public static string VSS_NAME_ARCHIVE = "*.zip";
        /// <summary>
        /// Holds a {0} placeholder, so it has to go through string.Format with one argument.
        /// </summary>
        public static string COMMON_BACKUP_DELETE = "Delete the {0} packages in the work folder?";
    }

    public static class CSSHelper
    {
        /// <summary>
        /// File dialog filter in "label|pattern" form; the pattern matches only files named
        /// srcsafe.ini.
        /// </summary>
        public static string VSS_FILTER = "SourceSafe database (srcsafe.ini)|srcsafe.ini";
        /// <summary>
        /// The administrator's own settings file, relative to the folder of srcsafe.ini.
        /// </summary>
        public static string VSS_SRCSAFE_INIFILE = @"users\admin\ss.ini";
        /// <summary>
        /// The trailing space is part of the value and must be kept wherever the text is matched or
        /// joined.
        /// </summary>
        public static string VSS_SRCSAFE_DELETED = "Deleted ";
        public static string VSS_SRCSAFE_VALIDATE = "SourceSafe";
        /// <summary>
        /// Compared with the lower-cased user name.
        /// </summary>
        public static string VSS_USER_ADMIN = "admin";
    }
}
