namespace ObviRix.Academic
{
	/// <summary>
	/// Texts of the certification exam launcher's messages.
	/// </summary>
	internal static class StringResources
	{
		internal const string ConnectToInternetToLaunchMessage = "Connect to the Internet to launch this certification exam.";
		internal const string OrbisCenterTitle = "Orbis Center";
		internal const string ScheduledToStartMessage = "This certification exam is scheduled from {0:g} to {1:g}.";
		internal const string MediaContentUnavailableMessage = "The exam content could not be downloaded. Please try again later.";
	}

	/// <summary>
	/// Log lines of the certification exam launcher.
	/// </summary>
	internal static class Strings
	{
		internal const string LoggerErrorExamOutline = "Could not download the exam package {0}: {1}";
		internal const string LoggerErrorExamPackage = "Could not download the exam {0} to {1}: {2}";
	}

	/// <summary>
	/// Texts of the student's exam panel.
	/// </summary>
	internal static class StringsUI
	{
		internal const string CONTENT_UPDATING_NOW = "Updating content...";
		internal const string TITLE_BOOK_PRODUCT_ACTIVATION_REQUIRED = "This exam requires an activation of {0}.";
		internal const string TITLE_BOOKS_PRODUCT_ACTIVATION_REQUIRED = "This exam requires an activation of one of: {0}.";
	}
}

namespace ObviRix.Academic.Properties
{
	/// <summary>
	/// Exam icons of the theme, as the home screen's certification panel names them.
	/// </summary>
	internal static class Resources
	{
		internal const string CertificationExamIconURI = "pack://application:,,,/DalviLin.Theme;Component/Images/24x24/";
		internal const string GenericExamIconURI = CertificationExamIconURI + "exam.png";
	}
}
