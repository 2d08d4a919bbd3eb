 
/*
 * Groups string constants by the screen or feature they belong to: tabs, the items under them,
 * startup actions, settings, registration state and navigation steps. Every value in the class is
 * distinct. Because each is a const, its text is copied into any code that uses it at compile
 * time, so changing a value only takes effect in code rebuilt against it.
 */
namespace SyriRel.Controls
{
	/// <summary>
	/// Holds only constants and is never meant to carry instance state.
	/// </summary>
	public class KeyConstants
	{
		public const string kFirstPageShown = "first_page_shown";

		/// <summary>
		/// Scan tab and its items.
		/// </summary>
		public const string kScanTab = "scan_tab";
		public const string kScanItem = "scan";
		public const string kResultsItem = "result";
		public const string kIgnoreItem = "ignore";
		public const string kDefragItem = "defrag";

		/// <summary>
		/// Backup tab and its actions.
		/// </summary>
		public const string kBackupTab = "backup_tab";
		public const string kBackupItem = "backup";
		public const string kRestoreBackupItem = "restore_backup";
		public const string kRemoveBackupItem = "remove_backup";

		public const string kStartupTab = "startup_tab";
		public const string kStartupItem = "remove";
	
		/// <summary>
		/// Bulk and selection actions on startup entries.
		/// </summary>
		public const string kStartupDisableSelected = "disable_selected";
		public const string kStartupRemoveSelected = "remove_selected";
		public const string kStartupEnableAll = "enable_all";
		public const string kStartupDisableAll = "disable_all";
		public const string kStartupChangeCaption = "swap_caption";
		
		/// <summary>
		/// Settings tab and its sections.
		/// </summary>
		public const string kSettingsTab = "settings_tab";
		public const string kGeneralSettings = "general_settings";
		public const string kAutoScheduling = "auto_scheduling";
		public const string kDiagnosticReport = "diagnosting_report";
		public const string kVersionUpdates = "version_updates";

		/// <summary>
		/// Keys for individual settings options.
		/// </summary>
		public const string kSettingCloseAfterFix = "close_after_fix";		
		public const string kSettingAutoRepair = "auto_repair";
		public const string kSettingCreateRollback = "create_rollback";
		public const string kSettingAutoUpdate = "auto_update";
		public const string kSettingPrompt = "prompt_update";
		public const string kSettingRemoveConcurrents = "remove_cleaners";

		public const string kEnterSerial = "enter_serial";
		public const string kEnterSerialTab = "enter_serial_tab";

		/// <summary>
		/// Registration and run-state flags.
		/// </summary>
		public const string kRegistered = "serial_entered";
		public const string kStartedBefore = "started_before";
		public const string kFinishedProperly = "finished_ok";
		public const string kRegisteredCopy = "registered_copy";
		public const string kCheckUpdatesAfterReg = "check_updates_after_reg";

		/// <summary>
		/// Steps that move the user into scanning or fixing.
		/// </summary>
		public const string kGoScanning = "go_scanning";
		public const string kGoSelectScan = "go_select_scan";
		public const string kGoFixing = "go_fining";
		public const string kFixAfterSerialInput = "fix_after_serial_input";
	}
}
