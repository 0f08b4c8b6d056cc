// Stand-in of Android's android.R (Xamarin's Android.Resource): the platform's own resource ids and the values the host gives them.
using System.Collections.Generic;

namespace Android
{
	public partial class Resource
	{
		public partial class Id
		{
			public const int Home = 16908332;
			public const int Content = 16908290;
			public const int Empty = 16908292;
			public const int Icon = 16908294;
			public const int List = 16908298;
			public const int Message = 16908299;
			public const int Summary = 16908304;
			public const int Text1 = 16908308;
			public const int Text2 = 16908309;
			public const int Title = 16908310;
			public const int Button1 = 16908313;
			public const int Button2 = 16908314;
			public const int Button3 = 16908315;
			public const int Checkbox = 16908289;
		}

		public partial class Layout
		{
			public const int SimpleListItem1 = 17367043;
			public const int SimpleListItem2 = 17367044;
			public const int SimpleListItemChecked = 17367045;
			public const int SimpleSpinnerItem = 17367048;
			public const int SimpleSpinnerDropDownItem = 17367049;
			public const int SimpleDropDownItem1Line = 17367050;
			public const int SimpleListItemSingleChoice = 17367055;
			public const int SimpleListItemMultipleChoice = 17367056;
			public const int SelectDialogItem = 17367057;
			public const int SelectDialogSingleChoice = 17367058;
			public const int SelectDialogMultiChoice = 17367059;
		}

		public partial class Color
		{
			public const int DarkerGray = 17170432;
			public const int White = 17170443;
			public const int Black = 17170444;
			public const int Transparent = 17170445;
			public const int HoloBlueLight = 17170450;
			public const int HoloBlueDark = 17170451;
			public const int HoloGreenLight = 17170452;
			public const int HoloGreenDark = 17170453;
			public const int HoloRedLight = 17170454;
			public const int HoloRedDark = 17170455;
			public const int HoloOrangeLight = 17170456;
			public const int HoloOrangeDark = 17170457;
			public const int HoloPurple = 17170458;
			public const int HoloBlueBright = 17170459;
		}

		public partial class String
		{
			public const int Cancel = 17039360;
			public const int No = 17039369;
			public const int Ok = 17039370;
			public const int Yes = 17039379;
		}

		public partial class Style
		{
			public const int TextAppearanceLarge = 16973890;
			public const int TextAppearanceMedium = 16973892;
			public const int TextAppearanceSmall = 16973894;
			public const int ThemeHoloLightDialog = 16973935;
		}

		public partial class Drawable
		{
			public const int IcDialogAlert = 17301543;
			public const int IcDialogInfo = 17301659;
		}
	}
}

namespace Android.App
{
	static partial class AndroidResourceValues
	{
		internal static readonly Dictionary<int, int> Colors = new Dictionary<int, int>
		{
			{ Android.Resource.Color.DarkerGray, unchecked((int)0xFFAAAAAA) },
			{ Android.Resource.Color.White, unchecked((int)0xFFFFFFFF) },
			{ Android.Resource.Color.Black, unchecked((int)0xFF000000) },
			{ Android.Resource.Color.Transparent, 0 },
			{ Android.Resource.Color.HoloBlueLight, unchecked((int)0xFF33B5E5) },
			{ Android.Resource.Color.HoloBlueDark, unchecked((int)0xFF0099CC) },
			{ Android.Resource.Color.HoloGreenLight, unchecked((int)0xFF99CC00) },
			{ Android.Resource.Color.HoloGreenDark, unchecked((int)0xFF669900) },
			{ Android.Resource.Color.HoloRedLight, unchecked((int)0xFFFF4444) },
			{ Android.Resource.Color.HoloRedDark, unchecked((int)0xFFCC0000) },
			{ Android.Resource.Color.HoloOrangeLight, unchecked((int)0xFFFFBB33) },
			{ Android.Resource.Color.HoloOrangeDark, unchecked((int)0xFFFF8800) },
			{ Android.Resource.Color.HoloPurple, unchecked((int)0xFFAA66CC) },
			{ Android.Resource.Color.HoloBlueBright, unchecked((int)0xFF00DDFF) },
		};

		/// <summary>
		/// Fixed English text; Android gives these strings in the device's language.
		/// </summary>
		internal static readonly Dictionary<int, string> Strings = new Dictionary<int, string>
		{
			{ Android.Resource.String.Cancel, "Cancel" },
			{ Android.Resource.String.No, "No" },
			{ Android.Resource.String.Ok, "OK" },
			{ Android.Resource.String.Yes, "Yes" },
		};
	}
}
