#pragma warning disable 1591

[assembly: global::Android.Runtime.ResourceDesignerAttribute("Sybebex.Resource", IsApplication=true)]

namespace Sybebex {
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource {
		static Resource() {
			Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public partial class Attribute {
			
			static Attribute() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute() {
			}
		}
		
		public partial class Boolean
		{			
			// aapt resource value: 0x7f040000
			public const int abc_action_bar_embed_tabs = 2130968576;
			
			// aapt resource value: 0x7f040001
			public const int abc_config_actionMenuItemAllCaps = 2130968577;
			
			// aapt resource value: 0x7f040002
			public const int mtrl_btn_textappearance_all_caps = 2130968578;
			
			static Boolean()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Boolean()
			{
			}
		}
		
		public partial class Color {
			
			static Color() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color() {
			}
		}
		
		public partial class Animation
		{
			// aapt resource value: 0x7f010000
			public const int fadeIn = 2130771968;
			
			// aapt resource value: 0x7f010001
			public const int fadeOut = 2130771969;
			
			// aapt resource value: 0x7f010002
			public const int slide_reverse_foward_in = 2130771970;
			
			// aapt resource value: 0x7f010003
			public const int slide_reverse_foward_out = 2130771971;
			
			// aapt resource value: 0x7f010004
			public const int zoom_in_img = 2130771972;
			
			// aapt resource value: 0x7f010005
			public const int zoom_out_img = 2130771973;
			
			static Animation()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Animation()
			{
			}
		}
		

		public partial class Drawable
		{
			// aapt resource value: 0x7f080000
			public const int AppIcon = 2131230720;
			
			// aapt resource value: 0x7f080001
			public const int ic_stat_Selnezo_Logo = 2131230721;
			
			// aapt resource value: 0x7f080002
			public const int icon = 2131230722;
			
			// aapt resource value: 0x7f080003
			public const int nav_back_arrow = 2131230723;
			
			// aapt resource value: 0x7f080004
			public const int splash = 2131230724;
			
			static Drawable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable()
			{
			}
		}
		

		public partial class Id
		{
			// aapt resource value: 0x7f0a0000
			public const int ContentWebView = 2131361792;
			
			// aapt resource value: 0x7f0a0001
			public const int FooterWebView = 2131361793;
			
			// aapt resource value: 0x7f0a0002
			public const int IonicProgBar = 2131361794;
			
			// aapt resource value: 0x7f0a0003
			public const int IonicProgFrame = 2131361795;
			
			// aapt resource value: 0x7f0a0004
			public const int NoInternetLbl = 2131361796;
			
			// aapt resource value: 0x7f0a0005
			public const int ToolBar = 2131361797;
			
			// aapt resource value: 0x7f0a0006
			public const int backButton = 2131361798;
			
			// aapt resource value: 0x7f0a0007
			public const int extendedWebViewRefresher = 2131361799;
			
			// aapt resource value: 0x7f0a0008
			public const int headerBackButton = 2131361800;
			
			// aapt resource value: 0x7f0a0009
			public const int headerCloseButton = 2131361801;
			
			// aapt resource value: 0x7f0a000a
			public const int imgIcon = 2131361802;
			
			// aapt resource value: 0x7f0a000b
			public const int ionicView = 2131361803;
			
			// aapt resource value: 0x7f0a000c
			public const int page_title = 2131361804;
			
			// aapt resource value: 0x7f0a000d
			public const int progressBar = 2131361805;
			
			// aapt resource value: 0x7f0a000e
			public const int progressBar_Total = 2131361806;
			
			// aapt resource value: 0x7f0a000f
			public const int progressText = 2131361807;
			
			// aapt resource value: 0x7f0a0010
			public const int progress_bar = 2131361808;
			
			// aapt resource value: 0x7f0a0011
			public const int root = 2131361809;
			
			// aapt resource value: 0x7f0a0012
			public const int settingsButton = 2131361810;
			
			// aapt resource value: 0x7f0a0013
			public const int tenantIcon = 2131361811;
			
			// aapt resource value: 0x7f0a0014
			public const int tenantName = 2131361812;
			
			// aapt resource value: 0x7f0a0015
			public const int webView = 2131361813;
			
			static Id()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id()
			{
			}
		}
		

		public partial class Layout
		{
			// aapt resource value: 0x7f0c0000
			public const int Main = 2131492864;
			
			// aapt resource value: 0x7f0c0001
			public const int ionic_view = 2131492865;
			
			// aapt resource value: 0x7f0c0002
			public const int main_page = 2131492866;
			
			// aapt resource value: 0x7f0c0003
			public const int splash_view = 2131492867;
			
			// aapt resource value: 0x7f0c0004
			public const int webview_page = 2131492868;
			
			static Layout()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout()
			{
			}
		}
		

		public partial class String
		{
			// aapt resource value: 0x7f0f0000
			public const int Press_Back_Again = 2131689472;
			
			// aapt resource value: 0x7f0f0001
			public const int RollbackMessage = 2131689473;
			
			// aapt resource value: 0x7f0f0002
			public const int appLoading = 2131689474;
			
			// aapt resource value: 0x7f0f0003
			public const int appStarting = 2131689475;
			
			// aapt resource value: 0x7f0f0004
			public const int app_name = 2131689476;
			
			// aapt resource value: 0x7f0f0005
			public const int appshare_empty = 2131689477;
			
			// aapt resource value: 0x7f0f0006
			public const int cant_phone_cleaned = 2131689478;
			
			// aapt resource value: 0x7f0f0007
			public const int checkingForUpdat = 2131689479;
			
			// aapt resource value: 0x7f0f0008
			public const int click_back_again_close = 2131689480;
			
			// aapt resource value: 0x7f0f0009
			public const int does_not_make_serving_area = 2131689481;
			
			// aapt resource value: 0x7f0f000a
			public const int downloadingFiles = 2131689482;
			
			// aapt resource value: 0x7f0f000b
			public const int fail_loadpage = 2131689483;
			
			// aapt resource value: 0x7f0f000c
			public const int no_content_to_share = 2131689484;
			
			// aapt resource value: 0x7f0f000d
			public const int noemail = 2131689485;
			
			// aapt resource value: 0x7f0f000e
			public const int notel = 2131689486;
			
			// aapt resource value: 0x7f0f000f
			public const int notice = 2131689487;
			
			// aapt resource value: 0x7f0f0010
			public const int please_change_address = 2131689488;
			
			// aapt resource value: 0x7f0f0011
			public const int promptForUpgrade = 2131689489;
			
			// aapt resource value: 0x7f0f0012
			public const int sms_continue = 2131689490;
			
			// aapt resource value: 0x7f0f0013
			public const int sms_not_sent = 2131689491;
			
			// aapt resource value: 0x7f0f0014
			public const int something_went_wrong_email_not_sent = 2131689492;
			
			// aapt resource value: 0x7f0f0015
			public const int title_activity_my_tenants = 2131689493;
			
			// aapt resource value: 0x7f0f0016
			public const int webfail = 2131689494;
			
			// aapt resource value: 0x7f0f0017
			public const int you_are_using_x_server = 2131689495;
			
			static String()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String()
			{
			}
		}
		
		public partial class Style {
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
		
		public partial class Styleable
		{
			
			private Styleable()
			{
			}
		}
		
		public class Xml
		{
			
			// aapt resource value: 0x7f120000
			public const int image_share_filepaths = 2131886080;
			
			// aapt resource value: 0x7f120001
			public const int xamarin_essentials_fileprovider_file_paths = 2131886081;
			static Xml()
			{
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml()
			{
			}
		}
	}
}
#pragma warning restore 1591
