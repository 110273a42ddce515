/*
 * Maps UI uses to icon name strings, each a base name followed by _20_regular or _20_filled. The
 * outer static class holds menu, object, common, command and tree icons, and nested classes group
 * those for activities, ticket states, product presence, confirmations and field types. Many
 * constants share a string, yet each holds its own copy, so changing the icon for one use means
 * editing every constant meant to follow it. Because the strings are const, they are compiled into
 * callers, and other assemblies keep the old values until they are rebuilt.
 */
namespace Mimerex.WebApp.ViewModels.Common.Icon
{
    /// <summary>
    /// Holds only const fields, so callers read values as IconViewModel.Name without any instance.
    /// </summary>
    public static class IconViewModel
    {
        // AMdataobjects menu
        public const string Tickets = "slide_multiple_20_regular";
        public const string Objects = "phone_laptop_20_regular";
        public const string Knowledge = "book_open_20_regular";
        public const string KnowledgeGlobe = "book_open_globe_20_regular";
        public const string News = "megaphone_20_regular";
        public const string Settings = "settings_20_regular";

        // AMdataobjects icons
        public const string Software = "apps_20_regular";
        public const string AMDocument = "document_folder_20_regular";
        public const string User = "person_20_regular";
        public const string Group = "people_20_regular";
        public const string License = "certificate_20_regular";
        public const string LicenseItem = "button_20_regular";
        /// <summary>
        /// Same string as CloneToDesktop under the commands, so both show one icon.
        /// </summary>
        public const string Installation = "desktop_arrow_down_20_regular";
        public const string CustomCommand = "flash_20_regular";
        public const string DataQuery = "text_bullet_list_square_20_regular";
        public const string TicketTemplate = "slide_hide_20_regular";
        public const string SoftwareProfile = "preview_link_20_regular";
        public const string SoftwareSubprofile = "content_view_gallery_20_regular";
        /// <summary>
        /// Same string as ProductPresenceIconViewModel.Optional; TicketStateIconViewModel.Approval
        /// instead shares its string with Rating.
        /// </summary>
        public const string Approval = "question_circle_20_regular";
        public const string File = "document_20_regular";
        public const string Registry = "puzzle_cube_piece_20_regular";
        public const string InitialSetup = "rocket_20_regular";
        public const string ReportSWScanIssue = "error_circle_settings_20_regular";
        public const string AIBot = "chat_sparkle_20_regular";
        public const string Organization = "building_20_regular";
        public const string Tasks = "task_list_square_ltr_20_regular";

        // common icons
        public const string Home = "home_20_regular";
        public const string Link = "link_20_regular";
        public const string Back = "arrow_left_20_filled";
        public const string Important = "important_20_filled";
        public const string Solution = "checkmark_20_filled";
        public const string ImportantFlag = "flag_20_filled";
        public const string Alert = "warning_20_filled";
        /// <summary>
        /// Same string as ConfirmationIconViewModel.RejectFilled; the regular form of this base
        /// name appears only as Reject.
        /// </summary>
        public const string Error = "dismiss_circle_20_filled";
        /// <summary>
        /// Regular counterpart of Alert's filled string, and the same value as
        /// ActIconViewModel.Alerts.
        /// </summary>
        public const string Warning = "warning_20_regular";
        public const string OpenInNewTab = "open_20_regular";
        public const string OpenInNewTabFilled = "open_20_filled";
        public const string More = "more_horizontal_20_regular";
        public const string Menu = "navigation_20_regular";
        public const string Search = "search_20_regular";
        public const string Help = "question_20_regular";
        public const string Attachment = "attach_20_regular";
        /// <summary>
        /// Close, UnassignLicense and Dismiss all hold this one string.
        /// </summary>
        public const string Close = "dismiss_20_regular";
        public const string Time = "clock_20_regular";
        /// <summary>
        /// AssignLicense holds the same string, so the two cannot be told apart by value.
        /// </summary>
        public const string OK = "checkmark_20_regular";
        public const string Filter = "filter_20_regular";
        public const string Info = "info_20_regular";
        public const string Empty = "circle_20_regular";
        public const string ChevronDoubleUp = "chevron_double_up_20_regular";
        public const string ChevronDoubleDown = "chevron_double_down_20_regular";
        public const string ChevronUp = "chevron_up_20_regular";
        /// <summary>
        /// TreeCollapse and TreeExpand below copy the ChevronDown and ChevronRight strings rather
        /// than referring to them, so editing one pair leaves the other unchanged.
        /// </summary>
        public const string ChevronDown = "chevron_down_20_regular";
        public const string ChevronRight = "chevron_right_20_regular";
        public const string Translate = "translate_20_regular";
        /// <summary>
        /// Selected is filled and Unselected regular, and their base names differ too, so they are
        /// not a simple style pair.
        /// </summary>
        public const string Selected = "checkmark_square_20_filled";
        public const string Unselected = "checkbox_unchecked_20_regular";
        public const string PdfDocument = "document_pdf_20_regular";
        public const string QrCode = "qr_code_20_regular";

        // dropdown menu commands
        public const string New = "add_circle_20_regular";
        /// <summary>
        /// Commands with a Filled twin, such as Edit and EditFilled, differ only in the final style
        /// suffix.
        /// </summary>
        public const string Edit = "edit_20_regular";
        public const string EditFilled = "edit_20_filled";
        public const string Delete = "delete_20_regular";
        public const string DeleteFilled = "delete_20_filled";
        public const string RestoreDeleted = "delete_off_20_regular";
        /// <summary>
        /// Same string as ConfirmationIconViewModel.Confirm and TicketStateIconViewModel.Resolved.
        /// </summary>
        public const string Enable = "checkmark_circle_20_regular";
        public const string EnableFilled = "checkmark_circle_20_filled";
        /// <summary>
        /// Same string as ProductPresenceIconViewModel.Forbidden.
        /// </summary>
        public const string Disable = "prohibited_20_regular";
        public const string Hide = "eye_off_20_regular";
        public const string RestoreHidden = "eye_20_regular";
        public const string Import = "arrow_upload_20_regular";
        public const string Export = "arrow_download_20_regular";
        public const string Maximize = "arrow_maximize_20_regular";
        public const string Minimize = "arrow_minimize_20_regular";
        public const string MinimizeToBar = "line_horizontal_1_20_regular";
        public const string PanelRightCollapse = "panel_right_contract_20_regular";
        public const string PanelRightExpand = "panel_right_expand_20_regular";
        public const string Copy = "copy_20_regular";
        public const string Paste = "clipboard_paste_20_regular";
        /// <summary>
        /// Down and Up are arrow icons, separate from ChevronDown and ChevronUp.
        /// </summary>
        public const string Down = "arrow_down_20_regular";
        public const string Up = "arrow_up_20_regular";
        public const string ChangeViewMode = "shape_subtract_20_regular";
        public const string Reply = "arrow_reply_20_regular";
        public const string ReplyToRequester = "arrow_reply_all_20_regular";
        public const string Forward = "arrow_forward_20_regular";
        public const string Send = "send_20_regular";
        public const string Print = "print_20_regular";
        public const string Move = "arrow_move_20_regular";
        public const string AssignLicense = "checkmark_20_regular";
        public const string UnassignLicense = "dismiss_20_regular";
        public const string EditPropertyValue = "table_cell_edit_20_regular";
        /// <summary>
        /// NewMessage, MarkAsUnread and ActIconViewModel.Email share this string, while MarkAsRead
        /// uses a separate one.
        /// </summary>
        public const string NewMessage = "mail_20_regular";
        public const string MarkAsRead = "mail_read_20_regular";
        public const string MarkAsUnread = "mail_20_regular";
        public const string Tag = "tag_20_regular";
        public const string MoveToService = "column_arrow_right_20_regular";
        public const string SelfAssign = "hand_left_20_regular";
        public const string Assign = "person_arrow_right_20_regular";
        public const string ChangeState = "arrow_circle_right_20_regular";
        /// <summary>
        /// Repeats Installation's string from the object icons.
        /// </summary>
        public const string CloneToDesktop = "desktop_arrow_down_20_regular";
        public const string Reset = "arrow_reset_20_regular";
        /// <summary>
        /// Same string as TicketStateIconViewModel.Approval.
        /// </summary>
        public const string Rating = "thumb_like_dislike_20_regular";
        public const string DeviceAdd = "phone_desktop_add_20_regular";
        public const string Play = "play_20_regular";
        public const string Diary = "book_20_regular";
        public const string ReorderDots = "re_order_dots_vertical_20_regular";
        /// <summary>
        /// Same string as FieldTypeIconViewModel.Date; CalendarAdd has both regular and filled
        /// forms.
        /// </summary>
        public const string Calendar = "calendar_20_regular";
        public const string CalendarAdd = "calendar_add_20_regular";
        public const string CalendarAddFilled = "calendar_add_20_filled";
        public const string PersonAdd = "person_add_20_regular";
        public const string Replace = "arrow_swap_20_regular";
        public const string Dismiss = "dismiss_20_regular";
        /// <summary>
        /// Same string as FieldTypeIconViewModel.Section.
        /// </summary>
        public const string ExpandAll = "arrow_expand_all_20_regular";
        public const string ExpandAllFilled = "arrow_expand_all_20_filled";
        public const string CollapseAll = "arrow_collapse_all_20_regular";
        public const string CollapseAllFilled = "arrow_collapse_all_20_filled";
        public const string Javascript = "javascript_20_regular";

        // tree
        public const string TreeExpand = "chevron_right_20_regular";
        public const string TreeCollapse = "chevron_down_20_regular";
        public const string TreeSectionShortcut = "arrow_outline_up_right_20_filled";
        public const string TreeAlert = "error_circle_20_filled";

        // ticket activities
        public class ActIconViewModel
        {
            /// <summary>
            /// Nested classes are reached through the outer class, as in
            /// IconViewModel.ActIconViewModel.Email.
            /// </summary>
            public const string Email = "mail_20_regular";
            public const string PhoneCall = "call_20_regular";
            public const string PersonalMeeting = "drink_coffee_20_regular";
            public const string Letter = "mail_edit_20_regular";
            public const string VoiceMessage = "mic_20_regular";
            public const string WrittenMessage = "calligraphy_pen_20_regular";
            public const string Form = "form_20_regular";
            public const string Note = "note_20_regular";
            public const string Process = "arrow_sync_20_regular";
            public const string Other = "chat_20_regular";
            public const string Alerts = "warning_20_regular";
        }

        // ticket states
        public class TicketStateIconViewModel
        {
            /// <summary>
            /// Approval here equals the outer Rating string, not the outer Approval.
            /// </summary>
            public const string New = "new_20_regular";
            public const string Ordinary = "circle_half_fill_20_regular";
            public const string Paused = "pause_20_regular";
            public const string Approval = "thumb_like_dislike_20_regular";
            public const string Resolved = "checkmark_circle_20_regular";
            public const string Reopened = "arrow_hook_up_right_20_regular";
        }

        // product presence flags
        public class ProductPresenceIconViewModel
        {
            /// <summary>
            /// Optional reuses the outer Approval string and Forbidden reuses Disable, so these
            /// presence flags look like those icons.
            /// </summary>
            public const string Optional = "question_circle_20_regular";
            public const string Mandatory = "arrow_circle_down_20_regular";
            public const string Forbidden = "prohibited_20_regular";
        }

        // confirmation kinds
        public class ConfirmationIconViewModel
        {
            /// <summary>
            /// Each choice has a regular and a Filled form with the same base name, differing only
            /// in the final suffix.
            /// </summary>
            public const string Confirm = "checkmark_circle_20_regular";
            public const string ConfirmFilled = "checkmark_circle_20_filled";
            public const string Reject = "dismiss_circle_20_regular";
            public const string RejectFilled = "dismiss_circle_20_filled";
            public const string Note = "comment_20_regular";
            public const string NoteFilled = "comment_20_filled";
        }

        // custom item field types
        public class FieldTypeIconViewModel
        {
            /// <summary>
            /// Date and Section reuse the outer Calendar and ExpandAll strings; the rest appear
            /// only here.
            /// </summary>
            public const string Text = "text_case_title_20_regular";
            public const string MultilineText = "text_number_format_20_regular";
            public const string Date = "calendar_20_regular";
            public const string DateTime = "calendar_clock_20_regular";
            public const string Number = "shifts_day_20_regular";
            public const string Bit = "checkbox_checked_20_regular";
            public const string ValueList = "group_list_20_regular";
            public const string Section = "arrow_expand_all_20_regular";
            public const string TextBlock = "text_field_20_regular";
        }
    }
}
