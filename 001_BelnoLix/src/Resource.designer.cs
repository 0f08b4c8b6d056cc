#pragma warning disable 1591

namespace BelnoLix
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.0.93")]
	public partial class Resource
	{
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public partial class Color
		{
			public const int TypeLocationColorLetters = 2132082688;
			
			public const int TypePickingColorLetters = 2132082689;
			
			public const int accent = 2132082690;
			
			public const int active = 2132082691;
			
			public const int backstock_location = 2132082692;
			
			public const int black = 2132082693;
			
			public const int blue = 2132082694;
			
			public const int btn_press = 2132082695;
			
			public const int colorPrimary = 2132082696;
			
			public const int cpb_blue = 2132082697;
			
			public const int cpb_green = 2132082698;
			
			public const int current = 2132082699;
			
			public const int darkRed = 2132082700;
			
			public const int dark_blue = 2132082701;
			
			public const int dark_green = 2132082702;
			
			public const int dark_red = 2132082703;
			
			public const int darkgreen = 2132082704;
			
			public const int darkyellow = 2132082705;
			
			public const int gray = 2132082706;
			
			public const int green = 2132082707;
			
			public const int greenColor = 2132082708;
			
			public const int greenColorText = 2132082709;
			
			public const int greencolor = 2132082710;
			
			public const int label_color = 2132082711;
			
			public const int lightWarningColor = 2132082712;
			
			public const int lockGreen = 2132082713;
			
			public const int lockOrange = 2132082714;
			
			public const int mainPalette = 2132082715;
			
			public const int maingreen = 2132082716;
			
			public const int nosincronizado = 2132082717;
			
			public const int orange = 2132082718;
			
			public const int pending = 2132082719;
			
			public const int picking_location = 2132082720;
			
			public const int primary_color = 2132082721;
			
			public const int purple = 2132082722;
			
			public const int red = 2132082723;
			
			public const int redColor = 2132082724;
			
			public const int redColorText = 2132082725;
			
			public const int redcolor = 2132082726;
			
			public const int sincronizado = 2132082727;
			
			public const int textColorMandatory = 2132082728;
			
			public const int text_black = 2132082729;
			
			public const int totalmentesincronizado = 2132082730;
			
			public const int white = 2132082731;
			
			public const int whitishyellow = 2132082732;
		}
		
		public partial class Drawable
		{
			public const int arrowdown = 2132148224;
			
			public const int arrowup = 2132148225;
			
			public const int border = 2132148226;
			
			public const int border_white = 2132148227;
			
			public const int btnshapenew = 2132148228;
			
			public const int btnshapenew2 = 2132148229;
			
			public const int button = 2132148230;
			
			public const int buttonCheckIn = 2132148231;
			
			public const int buttonCheckInd = 2132148232;
			
			public const int buttonCouncl = 2132148233;
			
			public const int buttonCouncld = 2132148234;
			
			public const int buttonInv = 2132148235;
			
			public const int buttonInvd = 2132148236;
			
			public const int buttonPack = 2132148237;
			
			public const int buttonPackd = 2132148238;
			
			public const int buttonPick = 2132148239;
			
			public const int buttonPickd = 2132148240;
			
			public const int buttonPrint = 2132148241;
			
			public const int buttonPrintd = 2132148242;
			
			public const int buttonProducts = 2132148243;
			
			public const int buttonProductsd = 2132148244;
			
			public const int buttonReturns = 2132148245;
			
			public const int buttonReturnsd = 2132148246;
			
			public const int buttonShip = 2132148247;
			
			public const int buttonShipd = 2132148248;
			
			public const int buttonTransfer = 2132148249;
			
			public const int buttonTransferd = 2132148250;
			
			public const int button_enabled = 2132148251;
			
			public const int button_gray = 2132148252;
			
			public const int collapse_arrow_small = 2132148253;
			
			public const int custom_button_green = 2132148254;
			
			public const int custom_button_red = 2132148255;
			
			public const int customlistview_off = 2132148256;
			
			public const int customlistview_on = 2132148257;
			
			public const int double_background = 2132148258;
			
			public const int down_arrow = 2132148259;
			
			public const int edit_text_layout = 2132148260;
			
			public const int edit_text_red_layout = 2132148261;
			
			public const int editable_entry_background = 2132148262;
			
			public const int edittext = 2132148263;
			
			public const int edittext_blue = 2132148264;
			
			public const int expand_arrow_small = 2132148265;
			
			public const int green_rounded = 2132148266;
			
			public const int green_rounded_button = 2132148267;
			
			public const int ic_no_picture = 2132148268;
			
			public const int img_placeholder = 2132148269;
			
			public const int itemrec = 2132148270;
			
			public const int itemrecd = 2132148271;
			
			public const int no_prod = 2132148272;
			
			public const int orange_btn_selector = 2132148273;
			
			public const int orange_rounded_button = 2132148274;
			
			public const int orderscreendetailborder = 2132148275;
			
			public const int orderscreendetailborderadjusted = 2132148276;
			
			public const int orderscreendetailborderdamaged = 2132148277;
			
			public const int product = 2132148278;
			
			public const int red_border = 2132148279;
			
			public const int red_rounded_button = 2132148280;
			
			public const int rounded = 2132148281;
			
			public const int rounded_btn = 2132148282;
			
			public const int rounded_green_button = 2132148283;
			
			public const int rounded_orange_button = 2132148284;
			
			public const int rounded_rect_2 = 2132148285;
			
			public const int rounded_red_button = 2132148286;
			
			public const int roundedgreen_btn = 2132148287;
			
			public const int selectionbutton = 2132148288;
			
			public const int selectionbuttonborder = 2132148289;
			
			public const int uneditable_entry_background = 2132148290;
			
			public const int up_arrow = 2132148291;
			
			public const int xmlbuttongreen = 2132148292;
			
			public const int xmlbuttonred = 2132148293;
			
			public const int yellow_btn_selector = 2132148294;
		}
	}
}
#pragma warning restore 1591
