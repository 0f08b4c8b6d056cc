/*
 * Shows one product line of a receipt so the user can enter quantity, unit of measure, damage
 * flag, comment, parameter values and a receiving bin, then add, edit or delete that receipt
 * detail or print labels for it. OnCreate reads the receipt, master line and optional detail ids
 * from the intent. CalculateTargetSites then loads candidate bins on a pool thread, and back on
 * the UI thread RefreshUi builds the form and RefreshAdapter fills the grouped bin list. UI
 * handlers and worker lambdas share fields such as currentSite, currentUoM, detail and
 * parameterView. Saving runs Save_Click, then GetParameters, then AddDetail or EditDetail, then a
 * background Continue step, then Done, which returns the ids to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DrameTia;

namespace BelnoLix
{
	/// <summary>
	/// Exported and reachable through the elmetro.NewItemDetails action. With SingleTop an instance
	/// already on top is reused, and the listed configuration changes do not recreate the activity,
	/// so state loaded in OnCreate is kept.
	/// </summary>
	[Activity(
	 Label = "Item Details",
	 MainLauncher = false,
	 LaunchMode = LaunchMode.SingleTop,
        ConfigurationChanges = ConfigChanges.Locale | ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ScreenOrientation = ScreenOrientation.Portrait,
        Exported = true)]
	[IntentFilter(new[] { "elmetro.NewItemDetails" }, Categories = new[] { "android.intent.category.DEFAULT" })]
	public class ReceiveItemActivity : DrameTia.ElmetroScanActivityEx
	{
		// Pairs each product parameter with the input view RefreshUi built for it, so
		// GetParameters can read the values back in the same order. The three date fields start at
		// today and are only read for Date parameters, where the spinners keep them updated.
		class Pview
		{
			public ProductParameter ProdPrm { get; set; }
			public View View { get; set; }
			public int monthSelected = DateTime.Now.Month;
			public int daySelected = DateTime.Now.Day;
			public int yearSelected = DateTime.Now.Year;
		}

		// Set from the intent in OnCreate. A missing or unmatched id leaves detail null, which
		// puts the screen in add mode instead of edit mode.
		string poDetailUniqueId = "";
		Button saveButton, printLabelButton;
		TextView productName;
		ImageView productImage;
		EditText qtyET;
		CheckBox damagedCB;
		EditText commentET;
		TableLayout parameterLayout;
		LinearLayout binsLayout;
		NonScrollListView receivingBinsLV;
		// Holds one entry per product parameter row, appended in RefreshUi in parameter order,
		// including rows hidden because the parameter is not visible.
		List<Pview> parameterView = new List<Pview>();

		SearchView searchView;
		// Lower-cased filter text from the search view. When it is empty, RefreshAdapter shows the
		// first 20 sites unfiltered.
		string searchCriteria = "";

		TableRow uomRow;
		Button uomButton;

		// Grouped view of allSites that the list adapter actually shows. RefreshAdapter replaces
		// it on each refresh, and it holds at most 20 bins in total.
		List<GroupT> sites = new List<GroupT>();

		ListAdapter adapter;

		string poUniqueId;
		string poMasterUniqueId;
		// Greater than zero when the receipt is for a pallet. The bin list is then hidden and the
		// id is stored on new details.
		int palletId;
		// True only when the FromScannerIntent extra is exactly "1"; it is copied into each saved
		// detail's Scanned flag.
		bool fromScan;
		ItemReceiptEx po;
		ItemReceiptMasterDetailEx master;
		ItemReceiptDetailEx detail;
		UnitOfMeasure currentUoM;
		// Bin the quantity will be received into. It is set by tapping the list, scanning a bin or
		// the damaged checkbox, or automatically when only one receiving site exists.
		TargetSiteToTransfer currentSite;
		// Remembers currentSite while the damaged checkbox redirects to the damaged area, so
		// unchecking can restore it.
		TargetSiteToTransfer siteBeforeDamaged;
		// Every candidate site loaded by CalculateTargetSites. It is filled and cleared on the
		// pool thread and read on the UI thread after that work finishes.
		List<TargetSiteToTransfer> allSites = new List<TargetSiteToTransfer>();

		// One section of the bin list: a heading and the bins that share one parent site. It
		// derives from Java.Lang.Object so GetItem can hand it to the Android adapter.
		class GroupT : Java.Lang.Object
		{
			public string Area { get; set; }
			public List<TargetSiteToTransfer> Bins { get; set; }
		}

		// Outer list adapter with one row per GroupT; each row hosts a nested list bound to its
		// own SitesListAdapter. The child adapters are kept in a list parallel to activity.sites,
		// so position in GetView picks the adapter for the same group.
		class ListAdapter : BaseAdapter
		{
			ReceiveItemActivity activity;

			List<SitesListAdapter> adapters = new List<SitesListAdapter>();

			public ListAdapter(ReceiveItemActivity context)
			{
				activity = context;
				adapters = new List<SitesListAdapter>();

				foreach (var item in activity.sites)
				{
					adapters.Add(new SitesListAdapter(activity, item.Bins));
				}
			}

			public override int Count
			{
				get
				{
					return activity.sites.Count;
				}
			}

			public override Java.Lang.Object GetItem(int position)
			{
				return activity.sites[position];
			}

			public override long GetItemId(int position)
			{
				return position;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				var view = convertView; // re-use an existing view, if one is available
				if (view == null) // otherwise create a new one
					view = activity.LayoutInflater.Inflate(Resource.Layout.chekin_group_layout, parent, false);

				GroupT t = activity.sites[position];

				var areaTV = view.FindViewById<TextView>(Resource.Id.areaTV);
				areaTV.Text = t.Area;

				var binsLV = view.FindViewById<NonScrollListView>(Resource.Id.binsLV);
				// The nested list gets the prebuilt adapter for this position rather than a new
				// one, so a recycled row is rebound to the correct group's bins.
				binsLV.Adapter = adapters[position];

				return view;
			}

			/// <summary>
			/// RefreshAdapter replaces activity.sites with new group objects, so the child adapters
			/// are rebuilt before the base call. Without this, the nested lists would keep the
			/// previous groups' bin lists.
			/// </summary>
			public override void NotifyDataSetChanged()
			{
				adapters = new List<SitesListAdapter>();

				foreach (var item in activity.sites)
				{
					adapters.Add(new SitesListAdapter(activity, item.Bins));
				}

				base.NotifyDataSetChanged();
			}
		}

		// Adapter for the bins of one group. Each row shows bin name, type, on-hand quantity and a
		// checkbox marking the current site, and tapping the row or the checkbox calls Select on
		// the activity.
		class SitesListAdapter : BaseAdapter
		{
			ReceiveItemActivity activity;
			List<TargetSiteToTransfer> sites;

			public SitesListAdapter(ReceiveItemActivity context, List<TargetSiteToTransfer> sites)
			{
				activity = context;
				this.sites = sites;
			}

			public override int Count
			{
				get
				{
					return sites.Count;
				}
			}

			public override Java.Lang.Object GetItem(int position)
			{
				return sites[position];
			}

			public override long GetItemId(int position)
			{
				return position;
			}

			public override View GetView(int position, View convertView, ViewGroup parent)
			{
				var view = convertView;
				if (view == null)
					view = activity.LayoutInflater.Inflate(Resource.Layout.inventory_bin_row, parent, false);


				var currentItem = sites[position];
				var ll = view.FindViewById<LinearLayout>(Resource.Id.mainLayout);
				var check = view.FindViewById<CheckBox>(Resource.Id.check);
				var binNameTV = view.FindViewById<TextView>(Resource.Id.binNameTV);
				var typeTV = view.FindViewById<TextView>(Resource.Id.typeTV);
				var productOHTV = view.FindViewById<TextView>(Resource.Id.productOHTV);
				check.Visibility = ViewStates.Visible;

				binNameTV.Text = currentItem.Site.Name;

				// Picking bins are labelled as such. Other bins read Back-stock only when the site
				// is a Location; otherwise the type text is left empty.
				if(currentItem.Site.UsedForPicking)
				{
					typeTV.Text = "Picking";
					typeTV.SetTextColor(activity.Resources.GetColor(Resource.Color.TypePickingColorLetters));
				}
				else
				{
					if (currentItem.Site.SiteType == SiteType.Location)
						typeTV.Text = "Back-stock";
					else
						typeTV.Text = "";
					typeTV.SetTextColor(activity.Resources.GetColor(Resource.Color.TypeLocationColorLetters));
				}

				// Shows the on-hand quantity of the master line's product at this bin, queried
				// with the master line's unit of measure.
				productOHTV.Text = "Product OH: " + currentItem.ProductOH(activity.master.Product.Id, activity.master.UoM).ToString();

				// Site.Color holds a decimal integer string that is converted to a packed ARGB
				// value. When no color is set, the background falls back to white.
				if (!String.IsNullOrEmpty(currentItem.Site.Color))
					binNameTV.SetBackgroundColor(new Android.Graphics.Color((Convert.ToInt32(currentItem.Site.Color))));
				else
					binNameTV.SetBackgroundColor(Android.Graphics.Color.White);

				// Ticked only for a row whose SiteId matches currentSite, so after Select and a
				// data-set refresh only the chosen bin shows as selected.
				check.Checked = activity.currentSite != null && activity.currentSite.SiteId == currentItem.SiteId;

				// save position
				view.Tag = currentItem;
				// Both the row and the checkbox carry the bin in Tag, refreshed on every bind, so
				// the shared click handler reads the bin now shown rather than the one the view
				// was created for.
				check.Tag = currentItem;

				// Handlers are attached only to freshly inflated views. A recycled view already
				// has them, and attaching again would run Select more than once per tap.
				if (convertView == null)
				{
					view.Click += View_Click;
					check.Click += View_Click;
				}

				return view;
			}

			/// <summary>
			/// The sender may be either the row or the checkbox; both carry the bin in Tag.
			/// </summary>
			void View_Click(object sender, EventArgs e)
			{
				var view = (sender as View);
				var site = view.Tag as TargetSiteToTransfer;
				activity.Select(site);
			}
		}

		// Looks up the views first, then reads the ids from the intent and resolves the receipt,
		// the master line and the optional detail. The bin adapter is attached while sites is
		// still empty; it is filled only after CalculateTargetSites finishes.
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			InitializeActivity();

			poUniqueId = Intent.GetStringExtra("PoIdIntent");
			poMasterUniqueId = Intent.GetStringExtra("MasterDetId");
			poDetailUniqueId = Intent.GetStringExtra("PoDetIdIntent");
			fromScan = Intent.GetStringExtra("FromScannerIntent") == "1";
			palletId = Intent.GetIntExtra("PalletId", 0);

			po = ItemReceiptEx.Find(poUniqueId);
			master = po.Details.FirstOrDefault(x => x.UniqueId == poMasterUniqueId);

			// A null detail means a new line is being received. Save_Click relies on this to
			// choose AddDetail over EditDetail.
			detail = master.Details.FirstOrDefault(x => x.UniqueId == poDetailUniqueId);

			adapter = new ListAdapter(this);
			receivingBinsLV.Adapter = adapter;

			// With BrarenoCustomization on, non-inventory products get no label button.
			printLabelButton.Visibility = (Config.BrarenoCustomization && master.Product.ItemType == ProductType.Non_Inventory) 
				? ViewStates.Gone : ViewStates.Visible;

			// Pallet receipts choose no bin on this screen, so the bin chooser is hidden.
			binsLayout.Visibility = palletId > 0 ? ViewStates.Gone : ViewStates.Visible;

			CalculateTargetSites();

			Intent.Dispose();
		}

		// Fills the form once the target sites are loaded. It sets product name and image, then
		// takes quantity, damage flag, unit and site from an existing detail or defaults from the
		// master line, then adds one table row per product parameter. Each call appends to
		// parameterLayout and parameterView, and it is only called when CalculateTargetSites
		// completes.
		void RefreshUi()
		{
			productName.Text = master.Product.Name;

			// When a description is given, non-inventory items show the line's own description in
			// place of the product name.
			if (master.Product.ItemType == ProductType.Non_Inventory && !String.IsNullOrEmpty(master.ItemDescription))
			{
				productName.Text = master.ItemDescription;
			}

			// The image path is checked on disk; a missing file shows the placeholder.
			if (!String.IsNullOrEmpty(master.Product.Image) && System.IO.File.Exists(master.Product.Image))
			{
				var uri = Android.Net.Uri.FromFile(new Java.IO.File(master.Product.Image));
				productImage.SetImageURI(uri);
			}
			else
				productImage.SetImageResource(Resource.Drawable.img_placeholder);

			if (detail != null)
			{
				qtyET.Text = detail.Received.ToString();
				damagedCB.Checked = detail.Damaged;
				currentUoM = detail.UoM;
				// Editing starts from the detail's saved quantity, damage flag, unit and site.
				currentSite = new TargetSiteToTransfer(detail.Site);
			}
			else
			{
				// New lines default to the master's pending quantity, or to 1 when nothing is
				// pending; for example, pending 7 gives 7 and pending 0 gives 1.
				qtyET.Text = (master.Pending > 0 ? master.Pending : 1).ToString();

				// allSites here holds what CalculateTargetSites left, so a single remaining entry
				// is chosen without the user picking it.
				if (allSites.Count == 1)
					currentSite = allSites[0];

				// UoM
				currentUoM = master.UoM;
			}

			// UoM
			if (currentUoM == null)
			{
				// Without a unit of measure the unit row is hidden, so UomButton_Click cannot be
				// reached.
				uomRow.Visibility = ViewStates.Gone;
			}
			else
			{
				uomButton.Text = currentUoM.Name;

				// Config.AllowChangeUoMInReceiving decides whether the unit can be switched; when
				// it cannot, the button is disabled and greyed.
				if (Config.AllowChangeUoMInReceiving)
				{
					uomButton.Enabled = true;
					uomButton.SetTextColor(Color.Black);
				}
				else
				{
					uomButton.Enabled = false;
					uomButton.SetTextColor(Color.Gray);
				}
			}

			var parameters = master.Product.Parameters;
			// Rows are inserted from index 1 of parameterLayout in the product's parameter order,
			// so whatever child sits at index 0 stays ahead of them.
			int i = 1;
			foreach (ProductParameter item in parameters)
			{
				TableRow row = new TableRow(this);
				var prodP = new TableLayout.LayoutParams(ViewGroup.LayoutParams.FillParent, ViewGroup.LayoutParams.WrapContent);
				prodP.TopMargin = 10;
				row.LayoutParameters = prodP;

				TableRow.LayoutParams wrapWrapTableRowParams = new TableRow.LayoutParams
					(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);

				TableRow.LayoutParams wrapParams = new TableRow.LayoutParams
					(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

				// Mandatory ---------------------------------------------------------------------------
				TextView mandatoryTV = new TextView(this);
				mandatoryTV.SetTextAppearance(Android.Resource.Style.TextAppearanceSmall);
				mandatoryTV.Text = "* ";
				mandatoryTV.SetTextColor(Resources.GetColor(Resource.Color.textColorMandatory));
				mandatoryTV.LayoutParameters = wrapWrapTableRowParams;

				// For optional parameters the asterisk stays in the layout but is invisible, so
				// the name column lines up across rows.
				if (!item.Parameter.IsMandatory)
					mandatoryTV.Visibility = ViewStates.Invisible;

				row.AddView(mandatoryTV);

				// Name ---------------------------------------------------------------------------
				TextView NameTV = new TextView(this);
				NameTV.SetTextAppearance(Android.Resource.Style.TextAppearanceSmall);
				NameTV.Text = item.Parameter.Name + ":  ";
				NameTV.LayoutParameters = wrapWrapTableRowParams;
				NameTV.Gravity = GravityFlags.Right | GravityFlags.CenterVertical;

				row.AddView(NameTV);

				// Value ---------------------------------------------------------------------------
				ParameterType tp = item.Parameter.Type;

				// Each case builds the value view, registers it in parameterView and then prefills
				// it. The existing detail is applied first; for PO receipts, master.ParameterValue
				// (keyed by the lower-cased parameter name) then overrides it and locks the field.
				switch (tp)
				{
					case ParameterType.Text:
						{
							var txt = new EditText(this);
							txt.LayoutParameters = wrapParams;

							if (detail != null)
							{
								// A parameter named lot, in any letter case, is read from the
								// detail's Lot field rather than from its ParameterValues.
								if (item.Parameter.Name.ToLower() == "lot")
									txt.Text = detail.Lot;
								else
								{
									var pv = detail.ParameterValues.FirstOrDefault(x => x.Parameter.Id == item.Id);
									if (pv != null)
									{
										txt.Text = pv.Value;
									}
								}
							}

							parameterView.Add(new Pview() { ProdPrm = item, View = txt });

							row.AddView(txt);
							// Runs after the detail prefill, so a value preset on the PO line
							// takes precedence.
							if (po.Type == EntityTypeEx.PO)
							{
								if(master.ParameterValue.ContainsKey(item.Parameter.Name.ToLower())) {
									txt.Text = master.ParameterValue[item.Parameter.Name.ToLower()];
									txt.Enabled = false;
								}
							}
						}
						break;
					case ParameterType.Numeric:
						{
							var num = new EditText(this);
							num.LayoutParameters = wrapParams;
							// Uses the decimal input flag for numeric values; GetParameters still
							// parses the text with double.TryParse.
							num.InputType = InputTypes.NumberFlagDecimal;

							if (detail != null)
							{
								var pv = detail.ParameterValues.FirstOrDefault(x => x.Parameter.Id == item.Id);
								if (pv != null)
								{
									num.Text = pv.Value;
								}
							}

							parameterView.Add(new Pview() { ProdPrm = item, View = num });

							row.AddView(num);
							if (po.Type == EntityTypeEx.PO)
							{
								if (master.ParameterValue.ContainsKey(item.Parameter.Name.ToLower()))
								{
									num.Text = master.ParameterValue[item.Parameter.Name.ToLower()];
									num.Enabled = false;
								}
							}

						}
						break;
					case ParameterType.Selection:
						{
							var value = new Button(this);
							value.SetBackgroundResource(Resource.Drawable.rounded_rect_2);
							value.SetTextColor(Color.Black);
							value.SetTypeface(value.Typeface, TypefaceStyle.Normal);
							value.SetPadding(40, 0, 40, 0);
							value.Gravity = GravityFlags.Left | GravityFlags.CenterVertical;
							value.LayoutParameters = wrapParams;

							parameterView.Add(new Pview() { ProdPrm = item, View = value });

							row.AddView(value);
							if (detail != null)
							{
								// A value from the existing detail is matched against the
								// product's predefined choices. When it is not among them, a
								// ParameterDefaultValue is made for it so Tag still carries the
								// saved value. Either way the choice is locked and greyed.
								var dpv = detail.ParameterValues.FirstOrDefault(x => x.ProductParameterId == item.Id);
								if (dpv != null)
								{
									var dvalue = item.DefaultValues.FirstOrDefault(x => x.Value == dpv.Value);
									if (dvalue == null)
										dvalue = new ParameterDefaultValue() { ProdParamId = item.Id, Value = dpv.Value };

									value.Text = dvalue.Value;
									value.Tag = dvalue;
									value.Enabled = false;
									value.SetTextColor(Color.Gray);
								}
							}
							else if (po.Type == EntityTypeEx.PO)
							{
								// For a new line on a PO, the value preset on the master line is
								// shown and locked the same way.
								if (master.ParameterValue.ContainsKey(item.Parameter.Name.ToLower())) {
									var dvalue = item.DefaultValues.FirstOrDefault(x => x.Value == master.ParameterValue[item.Parameter.Name.ToLower()]);
									if (dvalue == null)
										dvalue = new ParameterDefaultValue() { ProdParamId = item.Id, Value = master.ParameterValue[item.Parameter.Name.ToLower()] };

									value.Text = dvalue.Value;
									value.Tag = dvalue;
									value.Enabled = false;
									value.SetTextColor(Color.Gray);
								}
							}
							else if (item.DefaultValues.Count == 0)
							{
								// With no predefined choices, Tag holds an empty value rather than
								// null, so GetParameters records an empty string.
								value.Tag = new ParameterDefaultValue() { ProdParamId = item.Id, Value = "" };
								value.Text = "";
							}
							else if (item.DefaultValues.Count == 1)
							{
								// A single predefined choice is preselected. With several choices,
								// Tag stays null until the user picks one.
								value.Tag = item.DefaultValues[0];
								value.Text = item.DefaultValues[0].Value;
							}



							// The picker lists the predefined values with none preselected.
							// Pressing OK changes Tag and Text only if a row was tapped; otherwise
							// the previous value is kept. Locked buttons are disabled and do not
							// open it.
							value.Click += delegate (object a, EventArgs b)
							{
								var builder = new AlertDialog.Builder(this);
								builder.SetTitle(item.Parameter.Name);

								// Captured by both dialog callbacks; -1 means nothing has been
								// chosen yet.
								int which = -1;
								builder.SetSingleChoiceItems(item.DefaultValues.Select(x => x.Value).ToArray(), which, delegate (object s1, DialogClickEventArgs e1)
								{
									which = e1.Which;
								});

								builder.SetCancelable(false);
								builder.SetPositiveButton(GetString(Resource.String.ok), delegate (object s2, DialogClickEventArgs e2)
								{
									if (which > -1)
									{
										value.Tag = item.DefaultValues[which];
										value.Text = item.DefaultValues[which].Value;
									}
								});

								var alert = builder.Create();
								alert.Show();
							};
						}
						break;
					case ParameterType.Date:
						{

							// Date parameters use three spinners (month, day, year). Their
							// selections live in this Pview, and GetParameters turns them into a
							// date.
							var pView = new Pview() { ProdPrm = item, };
							List<string> monthItems = new List<string> { "January", "February", "March", "April", "May", "June",
							"July", "August", "September", "October", "November", "December" };
							List<string> yearItems = new List<string>();
							List<string> dayItems = new List<string>();

							DateTime dateTime = DateTime.Now;
							dateTime = dateTime.Date;
							var year = dateTime.Year;

							// Twenty years are offered: for a current year Y the list runs from
							// Y-10 to Y+9.
							for (int j = year - 10; j < year + 10; j++)
							{
								yearItems.Add(j.ToString());
							}

							LinearLayout layout = new LinearLayout(this);
							layout.Orientation = Orientation.Horizontal;
							layout.LayoutParameters = wrapParams;

							pView.View = layout;

							parameterView.Add(pView);

							if (detail != null)
							{
								var pv = detail.ParameterValues.FirstOrDefault(x => x.Parameter.Id == item.Id);
								if (pv != null)
								{
									// Stored date values are DateTime tick counts written as text,
									// the same format GetParameters produces.
									var time = new DateTime(Convert.ToInt64(pv.Value));
									pView.yearSelected = time.Year;
									pView.monthSelected = time.Month;
									pView.daySelected = time.Day;
								}
							}
							else
							{
								// New lines default to today, or to the PO line's preset date,
								// which also disables the layout.
								var time = DateTime.Today;
								if (po.Type == EntityTypeEx.PO) {
									if(master.ParameterValue.ContainsKey(item.Parameter.Name.ToLower())) {
										time = new DateTime(Convert.ToInt64(master.ParameterValue[item.Parameter.Name.ToLower()]));

										layout.Enabled = false;
									}
								}

								pView.yearSelected = time.Year;
								pView.monthSelected = time.Month;
								pView.daySelected = time.Day;
							}

							// monthSpinner
							var monthSpinner = new Spinner(this);
							monthSpinner.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
							layout.AddView(monthSpinner);

							var monthSpinnerAdapter = new ArrayAdapter<string>(this, Resource.Layout.spinner_center_text, monthItems);
							monthSpinnerAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
							monthSpinner.Adapter = monthSpinnerAdapter;
							// The month list is zero-based, so month 3 selects index 2.
							monthSpinner.SetSelection(pView.monthSelected - 1);

							//daySpinner
							var linLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
							linLayoutParams.LeftMargin = 10;

							// The day spinner has no adapter until rebuildDays runs for a month or
							// year selection.
							var daySpinner = new Spinner(this);
							daySpinner.LayoutParameters = linLayoutParams;
							layout.AddView(daySpinner);


							var yearSpinner = new Spinner(this);
							yearSpinner.LayoutParameters = linLayoutParams;
							layout.AddView(yearSpinner);

							// Years are padded with spaces for display. The year handler trims
							// them before parsing, and the initial selection looks up the unpadded
							// year in yearItems.
							var yearSpinnerAdapter = new ArrayAdapter<string>(this, Resource.Layout.spinner_center_text, yearItems.Select(x=>" "+x+" ").ToList());
							yearSpinnerAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
							yearSpinner.Adapter = yearSpinnerAdapter;
							yearSpinner.SetSelection(yearItems.FindIndex(x => x == pView.yearSelected.ToString()));

							// Reads the month from the month spinner and rebuilds the day list for
							// that month and year. It then clamps the chosen day to the month's
							// length and reselects it; for example, day 31 with February of a
							// non-leap year becomes 28 at index 27.
							EventHandler<AdapterView.ItemSelectedEventArgs> rebuildDays = delegate (object a, AdapterView.ItemSelectedEventArgs b)
							{
								var position = monthSpinner.SelectedItemId;
								pView.monthSelected = (int)position + 1;

								var days = DateTime.DaysInMonth(pView.yearSelected, pView.monthSelected);

								if (days == 0)
									return;

								dayItems.Clear();

								for (int j = 1; j <= days; j++)
								{
									dayItems.Add(j.ToString());
								}

								if (days < pView.daySelected)
									pView.daySelected = days;

								var daySpinnerAdapter = new ArrayAdapter<string>(this, Resource.Layout.spinner_center_text, dayItems.Select(x=> "  " + x + "  ").ToList());
								daySpinnerAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
								daySpinner.Adapter = daySpinnerAdapter;
								daySpinner.SetSelection(pView.daySelected - 1);
							};
							monthSpinner.ItemSelected += rebuildDays;

							// A year change matters for February, so the day list is rebuilt with
							// the new year.
							yearSpinner.ItemSelected += delegate (object a, AdapterView.ItemSelectedEventArgs b)
							{
								pView.yearSelected = Convert.ToInt32(yearSpinner.SelectedItem.ToString().Trim());
								rebuildDays(a, b);
							};

							daySpinner.ItemSelected += delegate (object a, AdapterView.ItemSelectedEventArgs b)
							{
								// Day labels are padded, so the text is trimmed before parsing.
								pView.daySelected = Convert.ToInt32(daySpinner.SelectedItem.ToString().Trim());
							};

							row.AddView(layout);
						}
						break;
				}

				// Hidden parameters keep their view in parameterView, and their values are still
				// collected on save.
				if (!item.Parameter.IsVisible)
				{
					row.Visibility = ViewStates.Gone;
				}
				parameterLayout.AddView(row, i);
				i++;
			}

			// Focus lands on the quantity field with its text selected, ready to be overwritten.
			qtyET.SetSelectAllOnFocus(true);
			qtyET.RequestFocus();
		}

		// Loads the candidate receiving sites on a pool thread behind a progress dialog. Back on
		// the UI thread it either shows an error and closes the screen as cancelled, or runs
		// RefreshUi and RefreshAdapter. Because currentSite and allSites are final before
		// RefreshUi runs, its defaults see the loaded lists.
		void CalculateTargetSites()
		{
			var progressDialog = ProgressDialog.Show(this, "", "Loading", true);

			ThreadPool.QueueUserWorkItem(state =>
			{
				bool error = false;

				try
				{
					// With BrarenoCustomization, parameters are fetched when the product has none;
					// if it still has none, that counts as a load failure.
					if (Config.BrarenoCustomization && master.Product.Parameters.Count == 0)
					{
						DataAccessEx.GetParametersFor(master.Product);
						if (master.Product.Parameters.Count == 0)
							throw new Exception("Error getting parameters for item " + master.Product.Name);
					}

					var productInventory = DataAccessEx.GetInventoryForProduct(master.Product.Id);

					allSites.Clear();

					// A receiving area without bins is itself a candidate site; otherwise each of
					// its bins is one. Each candidate is paired with the product's inventory rows
					// at that site.
					foreach (Area item in Warehouse.MyWarehouse.ReceivingAreas)
					{
						if (item.Bins.Count == 0)
						{
							TargetSiteToTransfer ts = new TargetSiteToTransfer(item.Site, productInventory.Where(x => x.Siteid == item.Site.Id).ToList());
							allSites.Add(ts);
						}
						else
						{
							foreach (var bin in item.Bins)
							{
								TargetSiteToTransfer ts = new TargetSiteToTransfer(bin, productInventory.Where(x => x.Siteid == bin.Id).ToList());
								allSites.Add(ts);
							}
						}
					}

					// A single receiving site becomes the current site and is dropped from the
					// list, so the user is not asked to choose it. For example, one area with no
					// bins leaves currentSite set and allSites empty.
					if (allSites.Count == 1)
					{
						currentSite = allSites[0];
						allSites.Clear();
					}

					// Extra transfer sites are added after the single-site check, so they never
					// trigger automatic selection.
					if (Config.AllowCheckInInReceiving)
						allSites.AddRange(DataAccessEx.GetTargetSiteForProductTransfer(master.Product, true));
				}
				catch (Exception ex)
				{
					Logger.CreateLog(ex);
					error = true;
				}
				finally
				{
					// The finally block dismisses the dialog whether loading failed or not. The
					// work is posted to the UI thread because Android views may only be touched
					// there.
					RunOnUiThread(() =>
					{
						progressDialog.Dismiss();

						if (error)
						{
							this.DisplayDialog(GetString(Resource.String.error), "Error loading data.", GetString(Resource.String.ok), delegate
							{
								var returnIntent = new Intent();
								SetResult(Result.Canceled, returnIntent);
								Finish();
							});

							return;
						}

						RefreshUi();

						RefreshAdapter();
					});
				}
			});
		}

		// Rebuilds sites from allSites. It filters by searchCriteria when set, keeps the first 20
		// matches, groups them by parent site and names each group after the matching picking area
		// or, failing that, after its first bin. GroupBy keeps groups in order of first
		// appearance, and the final NotifyDataSetChanged also rebuilds the child adapters.
		void RefreshAdapter()
		{
			sites = new List<GroupT>();

			if (String.IsNullOrEmpty(searchCriteria))
			{
				// Take runs before GroupBy, so the limit of 20 counts bins, not groups; for
				// example, 25 bins under 3 parents show only the groups that hold the first 20
				// bins.
				var query = allSites.Take(20).GroupBy(x => x.Site.ParentSiteId)
				  .ToList();

				foreach (var item in query)
				{
					GroupT t = new GroupT() { Bins = new List<TargetSiteToTransfer>() };
					var area = Warehouse.MyWarehouse.PickingArea.FirstOrDefault(x => x.Site.Id == item.Key);
					if (area == null)
						t.Area = item.First().Site.Name;
					else
						t.Area = area.Site.Name;

					foreach (var it in item)
					{
						t.Bins.Add(it);
					}

					sites.Add(t);
				}
			}
			else
			{
				// Matches a case-insensitive substring of the bin name, since searchCriteria is
				// already lower-cased.
				var query = allSites.Where(x => x.Site.Name.ToLowerInvariant().Contains(searchCriteria)).Take(20).GroupBy(x => x.Site.ParentSiteId);

				foreach (var item in query)
				{
					GroupT t = new GroupT() { Bins = new List<TargetSiteToTransfer>() };
					var area = Warehouse.MyWarehouse.PickingArea.FirstOrDefault(x => x.Site.Id == item.Key);
					if (area == null)
						t.Area = item.First().Site.Name;
					else
						t.Area = area.Site.Name;

					foreach (var it in item)
					{
						t.Bins.Add(it);
					}

					sites.Add(t);
				}
			}

			adapter.NotifyDataSetChanged();
		}

		// Looks up every view and wires the handlers. OnCreate calls it before anything that
		// RefreshUi or the adapters use.
		void InitializeActivity()
		{
			SetContentView(Resource.Layout.receive_item_details);

			RequestedOrientation = ScreenOrientation.Portrait;

			saveButton = FindViewById<Button>(Resource.Id.saveButton);
			saveButton.Click += Save_Click;

			productName = FindViewById<TextView>(Resource.Id.productName);
			productImage = FindViewById<ImageView>(Resource.Id.productImage);
			productImage.Click += ProductImage_Click;

			parameterLayout = FindViewById<TableLayout>(Resource.Id.parameterLayout);

			qtyET = FindViewById<EditText>(Resource.Id.qtyET);
			commentET = FindViewById<EditText>(Resource.Id.commentET);
			damagedCB = FindViewById<CheckBox>(Resource.Id.damagedCB);
			damagedCB.Click += DamagedCB_Click;

			printLabelButton = FindViewById<Button>(Resource.Id.printLabelButton);
			printLabelButton.Click += PrintLabelButton_Click;

			binsLayout = FindViewById<LinearLayout>(Resource.Id.binsLayout);
			receivingBinsLV = FindViewById<NonScrollListView>(Resource.Id.receivingBinsLV);

			searchView = FindViewById<SearchView>(Resource.Id.searchView);
			// The search box starts collapsed, and each text change refilters the bin list.
			searchView.SetIconifiedByDefault(true);
			searchView.QueryTextChange += SearchBar_QueryTextChange;

			uomRow = FindViewById<TableRow>(Resource.Id.uomRow);
			uomButton = FindViewById<Button>(Resource.Id.uomButton);
			uomButton.Click += UomButton_Click;
		}

		// Switches the unit while keeping the physical amount: the quantity is converted to base
		// units with the old Conversion, then divided by the new one. For example, 2 in a unit
		// with Conversion 12 becomes 24 base units, shown as 24 in a unit with Conversion 1.
		void UomButton_Click(object sender, EventArgs e)
		{
			double qty = String.IsNullOrEmpty(qtyET.Text) ? 0 : Convert.ToDouble(qtyET.Text);
			if (qty != 0) {
				qty *= currentUoM.Conversion;
			}

			var builder = new AlertDialog.Builder(this);
			builder.SetTitle("Unit Of Measure");


			// Units are listed by ascending Conversion with the current one preselected; which is
			// -1 if the current unit is not in the family.
			var uoms = master.Product.UoMFamily.OrderBy(x => x.Conversion).ToList();
			int which = uoms.FindIndex(x => x.Id == currentUoM.Id);

			builder.SetSingleChoiceItems(uoms.Select(x => x.Name).ToArray(), which, delegate (object s1, DialogClickEventArgs e1)
			{
				which = e1.Which;
			});

			builder.SetCancelable(false);
			builder.SetPositiveButton(GetString(Resource.String.ok), delegate (object s2, DialogClickEventArgs e2)
			{
				if (which > -1)
				{
					currentUoM = uoms[which];
					uomButton.Text = uoms[which].Name;

					if (qty != 0)
						qty /= currentUoM.Conversion;

					qtyET.Text = qty.ToString();
				}
			});

			var alert = builder.Create();
			alert.Show();
		}

		// Hands PrintLabels to the printer provider, which supplies the copy count.
		void PrintLabelButton_Click(object sender, EventArgs e)
		{
			HideKeyBoard();
			PrinterProvider.PrintLabelDocument(this, PrintLabels);
		}

		// Builds an unsaved detail from the current form, the same way ContinueAdding does,
		// renders it as a label and sends it to the current printer in batches. Returns an empty
		// string on success or when parameter validation fails (GetParameters has then shown its
		// own dialog), and an error message when a batch fails to print.
		string PrintLabels(int copies)
		{
			var printer = PrinterProvider.CurrentPrinter();

			var params1 = GetParameters();
			if (params1 == null)
				return "";

			double qty = String.IsNullOrEmpty(qtyET.Text) ? 0 : Convert.ToDouble(qtyET.Text);
			double pend = qty;
			// Ordered is capped at the master's pending amount; for example, qty 5 with 3 pending
			// gives Ordered 3.
			if (master.Pending < qty)
				pend = master.Pending;

			ItemReceiptDetailEx newDetail = new ItemReceiptDetailEx(currentSite != null ? currentSite.SiteId : 0)
			{
				Product = master.Product,
				Received = qty,
				Ordered = pend,
				UoM = currentUoM,
				Comment = commentET.Text,
				Scanned = fromScan,
				Damaged = damagedCB.Checked,
                ParameterValues = params1,
				Soli = master.Soli,
				ItemDescription = master.ItemDescription,
			};

			var qrUniqueId = DataAccessEx.CreateQrUniqueId(newDetail.ParameterValues);
			newDetail.QrUniqueId = qrUniqueId;

			var labels = new List<LabelEx>();
			var bulkLabels = new List<List<LabelEx>>();

			var label = new LabelEx(po, newDetail);

			var numberOfLabels = copies;
			// With PrintLabelPerReceivedQty, one set of copies is printed per received unit, using
			// the whole part of the quantity; for example, 2 copies and 5.6 received give 10
			// labels.
			if (Config.PrintLabelPerReceivedQty)
				numberOfLabels *= (int)newDetail.Received;

			for (int i = 0; i < numberOfLabels; i++)
			{
				// A new batch starts once the current one holds more than MaxLabelToPrint labels,
				// so full batches hold MaxLabelToPrint + 1. Every entry is the same label object.
				if (labels.Count > Config.MaxLabelToPrint)
				{
					bulkLabels.Add(labels);
					labels = new List<LabelEx>();
				}

				labels.Add(label);
			}

			bulkLabels.Add(labels);

			foreach (var list in bulkLabels)
			{
				// Printing stops at the first failed batch; batches already sent stay printed.
				if (!printer.PrintLabel(list, ZebraLabelType.ItemReceipt, 1))
				{
					return GetString(Resource.String.errorPrintingTag);
				}
			}

			// Marks only the local detail that was used for the label.
			newDetail.LabelPrinted = true;

			return String.Empty;
		}

		// Stored lower-cased so RefreshAdapter can compare it against lower-cased bin names.
		void SearchBar_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
		{
			searchCriteria = e.NewText.ToLowerInvariant();
			RefreshAdapter();
		}

		protected void HideKeyBoard()
		{
			InputMethodManager imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
			imm.HideSoftInputFromWindow(qtyET.WindowToken, 0);
		}

		// Opens the product image screen only when the product has an image path set.
		void ProductImage_Click(object sender, EventArgs e)
		{
			if (String.IsNullOrEmpty(master.Product.Image))
				return;

			var newIntent = new Intent(this, typeof(NewProductImageActivity));
			newIntent.PutExtra("ProdIdIntent", master.Product.Id);
			StartActivity(newIntent);
		}

		// Reads each view in parameterView, in order, into a ParameterValue list. At the first
		// mandatory parameter without a value it shows a warning and returns null, which every
		// caller treats as an abort.
		List<ParameterValue> GetParameters()
		{
			List<ParameterValue> parms = new List<ParameterValue>();

			foreach (Pview pv in parameterView)
			{
				var type = pv.ProdPrm.Parameter.Type;
				switch (type)
				{
					case ParameterType.Text:
						string text = ((EditText)pv.View).Text;

						if (pv.ProdPrm.Parameter.IsMandatory && String.IsNullOrEmpty(text))
						{
							this.DisplayDialog(GetString(Resource.String.warning), "The " + pv.ProdPrm.Parameter.Name + " is mandatory");
							return null;
						}
						parms.Add(new ParameterValue() { ProductParameterId = pv.ProdPrm.Id, Value = text });

						break;
					case ParameterType.Numeric:
						double num;
						// Unparsable text leaves num at 0, and 0 counts as missing for a mandatory
						// numeric parameter, so a mandatory value of 0 is refused.
						double.TryParse(((EditText)pv.View).Text, out num);

						if (num == 0 && pv.ProdPrm.Parameter.IsMandatory)
						{
							this.DisplayDialog(GetString(Resource.String.warning), "The " + pv.ProdPrm.Parameter.Name + " is mandatory");
							return null;
						}
						parms.Add(new ParameterValue() { ProductParameterId = pv.ProdPrm.Id, Value = num.ToString() });
						break;
					case ParameterType.Selection:
						// The chosen ParameterDefaultValue is held in the button's Tag.
						var dv = pv.View.Tag as ParameterDefaultValue;
						if (dv == null && pv.ProdPrm.Parameter.IsMandatory)
						{
							this.DisplayDialog(GetString(Resource.String.warning), "The " + pv.ProdPrm.Parameter.Name + " is mandatory");
							return null;
						}
						parms.Add(new ParameterValue() { ProductParameterId = pv.ProdPrm.Id, Value = dv != null ? dv.Value : "" });
						break;
					case ParameterType.Date:
						// Dates are saved as tick counts in text, matching how RefreshUi reads
						// them back.
						var time = new DateTime(pv.yearSelected, pv.monthSelected, pv.daySelected);
						parms.Add(new ParameterValue() { ProductParameterId = pv.ProdPrm.Id, Value = time.Ticks.ToString() });
						break;
				}
			}

			return parms;
		}

		// Checking damaged remembers the previous site, sends the line to the warehouse's damaged
		// area and hides the bin list. Unchecking restores the detail's own site when editing, or
		// the single candidate site when there is exactly one, or else the remembered site with
		// the bin list shown again.
		void DamagedCB_Click(object sender, EventArgs e)
		{
			if (damagedCB.Checked)
			{
				siteBeforeDamaged = currentSite;
				currentSite = new TargetSiteToTransfer(Warehouse.MyWarehouse.DamagedArea.Site);
				binsLayout.Visibility = ViewStates.Gone;
			}
			else
			{
				if (detail != null)
				{
					currentSite = new TargetSiteToTransfer(detail.Site);
				}
				else
				{
					if (allSites.Count == 1)
						currentSite = allSites[0];
					else
					{
						currentSite = siteBeforeDamaged;
						binsLayout.Visibility = ViewStates.Visible;
					}
				}

			}
		}

		// Returns Ok with the master line id and, when a detail exists, its id as well; after a
		// successful add, detail is the newly created line.
		void Done()
		{
			Intent returnIntent = new Intent();

			if (detail != null)
				returnIntent.PutExtra("LastDetId", detail.UniqueId);

			returnIntent.PutExtra("MasterDetId", master.UniqueId);
			SetResult(Android.App.Result.Ok, returnIntent);
			Finish();
		}

        // Returns true for every key, so no key reaches the base handler. Back asks whether to
        // save: yes runs the normal save path, while no deletes the master line if it has nothing
        // ordered and no details, then closes as cancelled.
        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
			if (keyCode == Keycode.Back)
			{
				this.DisplayDialog(GetString(Resource.String.warning), "Do you want to save your changes?", false, GetString(Resource.String.yes), GetString(Resource.String.no), delegate (object a, DialogClickEventArgs b)
				{
					Save_Click(null, null);
				}, delegate (object a, DialogClickEventArgs b)
				{
					if(master.TotalOrdered == 0 && master.Details.Count == 0)
						DataAccessEx.DeletePOMasterDetail(po, master);

					var returnIntent = new Intent();
					SetResult(Result.Canceled, returnIntent);
					Finish();
				});
			}

			return true;
        }

        // Validates the parameters, then adds a new line or edits the existing one, depending on
        // whether OnCreate found a detail. The back dialog and a bin scan also call it, with null
        // arguments.
        void Save_Click(object sender, EventArgs e)
		{
			HideKeyBoard();

			var params1 = GetParameters();
			if (params1 == null)
				return;

			if (detail == null)
				AddDetail(params1);
			else
				EditDetail(params1);
		}

		// Scanner callback, with its work moved to the UI thread. The scanner is marked busy first
		// and released on every exit path, including exceptions; only bin barcodes are acted on.
		public override void OnDecodeDataQR(object sender, EventArgs e)
		{
			RunOnUiThread(() =>
			{
				Logger.CreateLog("NewCheckInDetailsActivity OnDecodeData");

				try
				{
					SetScannerWorking();

					var qr = sender as BarcodeDecoder;

					if (!qr.IsValid)
					{
						this.DisplayDialog(GetString(Resource.String.warning), "The scanned barcode is not in the correct format");

						ReleaseScanner();
						return;
					}

					if (qr.IsBin)
						ScanBin(qr);
					else
						ReleaseScanner();
				}
				catch (Exception ex)
				{
					ActivityExtensionMethods.ManageException(ex);
					ReleaseScanner();
				}
			});
		}

		// Maps the scanned barcode to a site and makes the matching entry in allSites current. It
		// shows that entry through the search box, whose query change refilters the list. With
		// BrarenoCustomization the line is saved right after the scan.
		void ScanBin(BarcodeDecoder qr)
		{
			var site = SiteEx.FindScannedSite(qr);
			if (site == null)
			{
				this.DisplayDialog(GetString(Resource.String.error), "Inventory Site Not Found");
				ReleaseScanner();
				return;
			}

			currentSite = allSites.FirstOrDefault(x => x.SiteId == site.Id);

			searchView.SetQuery(currentSite.Site.Name, true);
			searchView.Iconified = false;

			adapter.NotifyDataSetChanged();
			ReleaseScanner();
			if (Config.BrarenoCustomization)
				Save_Click(null, null);
		}

		// Checks on the UI thread before the background add: the quantity is not zero, a site is
		// chosen, and the quantity is not above a positive pallet size. For example, pallet size
		// 40 rejects 41, while a pallet size of 0 sets no limit.
		void AddDetail(List<ParameterValue> values)
		{
			double qty = String.IsNullOrEmpty(qtyET.Text) ? 0 : Convert.ToDouble(qtyET.Text);
			if (qty == 0)
			{
				this.DisplayDialog(GetString(Resource.String.warning), "The qty cannot be 0. Please enter a valid value or go back to discard the changes.");
				return;
			}

			if (currentSite == null)
			{
				this.DisplayDialog(GetString(Resource.String.warning), "Please select a site before saving the changes.");
				return;
			}

			if(master.Product.PalletSize > 0 && qty > master.Product.PalletSize)
            {
				this.DisplayDialog(GetString(Resource.String.warning), "The qty cannot be greater than the pallet size of the product.");
				return;
			}

			ContinueAdding(qty, commentET.Text, values);
		}

		// Adds the line on a pool thread and reports the outcome on the UI thread. A
		// WarehouseException keeps its type for the handling below; any other exception is logged
		// and turned into a generic Error.
		void ContinueAdding(double qty, string comment, List<ParameterValue> value)
		{
			var progressDialog = ProgressDialog.Show(this, "", "Loading", true);

			ThreadPool.QueueUserWorkItem(state =>
			{
				WarehouseException exception = null;

				try
				{
					var uniqueId = DataAccessEx.CreateQrUniqueId(value);

					// Reloads the PO's details first, so master.Pending and master.Details reflect
					// the latest state before Ordered is derived and duplicates are looked up.
					DataAccessEx.GetPODetails(po, master);

					// Ordered is the received quantity capped at what is still pending; for
					// example, 3 pending and 5 received give Ordered 3 and Received 5.
					double pend = qty;
					if (master.Pending < qty)
						pend = master.Pending;

					ItemReceiptDetailEx newDetail = new ItemReceiptDetailEx(currentSite.SiteId)
					{
						Product = master.Product,
						Received = qty,
						Ordered = pend,
						Comment = comment,
						Scanned = fromScan,
						Damaged = damagedCB.Checked,
						QrUniqueId = uniqueId,
						ParameterValues = value,
						UoM = currentUoM,
						Soli = master.Soli,
						ItemDescription = master.ItemDescription,
						PalletId = palletId
					};

					// A parameter named lot, in any letter case, also fills the detail's Lot
					// field.
					var lot = value.FirstOrDefault(x => x.Parameter.Name.ToLower() == "lot");
					if (lot != null)
						newDetail.Lot = lot.Value;

					// If a line already has the same parameter-based QrUniqueId, site and damaged
					// flag, its UniqueId is given to the new detail, so AddPODetail receives that
					// existing line's id.
					var existingProduct = master.Details.FirstOrDefault(x => x.QrUniqueId == newDetail.QrUniqueId && x.SiteId == newDetail.SiteId && x.Damaged == newDetail.Damaged);

					if (existingProduct != null)
						newDetail.UniqueId = existingProduct.UniqueId;

					DataAccessEx.AddPODetail(po, newDetail, master.UniqueId);

					// Set only after AddPODetail returns, so Done reports the new line's id.
					detail = newDetail;
				}
				catch (WarehouseException wex)
				{
					exception = wex;
				}
				catch (Exception ex)
				{
					Logger.CreateLog(ex);

					exception = new WarehouseException(WarehouseExceptionType.Error, "Error processing request.");
				}

				bool refreshUI = false;
				// For MoreThanOrdered the details are reloaded to learn whether anything is still
				// pending.
				if (exception != null && exception.Type == WarehouseExceptionType.MoreThanOrdered)
				{
					DataAccessEx.GetPODetails(po, master);

					if (master.Pending > 0)
						refreshUI = true;
				}

				RunOnUiThread(() =>
				{
					progressDialog.Dismiss();

					if (exception != null)
					{
						this.DisplayDialog(GetString(Resource.String.error), exception.Message, GetString(Resource.String.ok), delegate (object a, DialogClickEventArgs b)
						{
							// TransactionStatus returns to the header screen that matches the
							// receipt type, clearing the activity states and back stack above it.
							if (exception.Type == WarehouseExceptionType.TransactionStatus)
							{
								var currentType = typeof(NewPOHeaderActivity);
								if(po.Type == EntityTypeEx.ItemReceipt) {
									currentType = typeof(ItemReceiptHeaderActivity);
								}

								Intent intentEx = new Intent(this, currentType);

								ActivityState.RemoveStatesUntilGetType(currentType.FullName);

								intentEx.AddFlags(ActivityFlags.ClearTop);

								StartActivity(intentEx);
							}
							else if (exception.Type == WarehouseExceptionType.LineNotFound || exception.Type == WarehouseExceptionType.LineLocked)
							{
								var returnIntent = new Intent();
								SetResult(Result.Canceled, returnIntent);
								Finish();
							}
							else if (exception.Type == WarehouseExceptionType.MoreThanOrdered)
							{
								// If something is still pending, the quantity is reset to that
								// amount so the user can retry; otherwise the screen closes as
								// cancelled.
								if (refreshUI)
								{
									qtyET.Text = master.Pending.ToString();
								}
								else
								{
									var returnIntent = new Intent();
									SetResult(Result.Canceled, returnIntent);
									Finish();
								}
							}
						});

						return;
					}

					Done();
				});
			});
		}

		// While editing, a quantity of 0 means delete the line, after the user confirms. Otherwise
		// the same pallet-size check as AddDetail applies, and currentSite already holds the
		// detail's site from RefreshUi.
		void EditDetail(List<ParameterValue> values)
		{
			double qty = String.IsNullOrEmpty(qtyET.Text) ? 0 : Convert.ToDouble(qtyET.Text);
			if (qty == 0)
			{
				this.DisplayDialog(GetString(Resource.String.warning),
				"The edited line will be deleted from the transaction. Are you sure you want to continue?",
				false, GetString(Resource.String.yes), GetString(Resource.String.no), delegate (object a, DialogClickEventArgs b)
				{
					DeleteDetail();
				}, delegate (object a, DialogClickEventArgs b)
				{
					return;
				}
				);

				return;
			}

			if(master.Product.PalletSize > 0 && qty > master.Product.PalletSize)
            {
				this.DisplayDialog(GetString(Resource.String.warning), "The qty cannot be greater than the pallet size of the product.");
				return;
			}

			ContinueEdinting(qty, commentET.Text, values);
		}

		// Follows the same background flow as ContinueAdding, but replaces the existing detail
		// through EditPODetail and also closes the screen on DetailNotFound.
		void ContinueEdinting(double qty, string comment, List<ParameterValue> value)
		{
			var progressDialog = ProgressDialog.Show(this, "", "Loading", true);

			ThreadPool.QueueUserWorkItem(state =>
			{
				WarehouseException exception = null;

				try
				{
					var uniqueId = DataAccessEx.CreateQrUniqueId(value);

					DataAccessEx.GetPODetails(po, master);

					// This line's current received amount is added back to pending, since the line
					// is being replaced. For example, 2 pending and 4 received on this line allow
					// up to 6, so qty 7 gives Ordered 6.
					double total = master.Pending + detail.Received;

					double newOrdered = qty;
					if (qty > total)
						newOrdered = total;

					// A pallet id from the intent wins; otherwise the edited line keeps its own
					// pallet id.
					ItemReceiptDetailEx newDetail = new ItemReceiptDetailEx(currentSite.SiteId)
					{
						Product = master.Product,
						Received = qty,
						Ordered = newOrdered,
						Comment = comment,
						Scanned = fromScan,
						Damaged = damagedCB.Checked,
						QrUniqueId = uniqueId,
						ParameterValues = value,
						UoM = currentUoM,
						Soli = master.Soli,
						ItemDescription = master.ItemDescription,
						PalletId = palletId > 0 ? palletId : detail.PalletId
					};

					var lot = value.FirstOrDefault(x => x.Parameter.Name.ToLower() == "lot");
					if (lot != null)
						newDetail.Lot = lot.Value;

					var existingProduct = master.Details.FirstOrDefault(x => x.QrUniqueId == newDetail.QrUniqueId && x.SiteId == newDetail.SiteId && x.Damaged == newDetail.Damaged);

					if (existingProduct != null)
						newDetail.UniqueId = existingProduct.UniqueId;

					// Both the old and the new detail are passed so the stored line can be
					// replaced; detail then points to the replacement.
					DataAccessEx.EditPODetail(po, detail, newDetail, master.UniqueId);

					detail = newDetail;
				}
				catch (WarehouseException wex)
				{
					exception = wex;
				}
				catch (Exception ex)
				{
					Logger.CreateLog(ex);

					exception = new WarehouseException(WarehouseExceptionType.Error, "Error processing request.");
				}

				bool refreshUI = false;
				if (exception != null && exception.Type == WarehouseExceptionType.MoreThanOrdered)
				{
					DataAccessEx.GetPODetails(po, master);

					if (master.Pending > 0)
						refreshUI = true;
				}

				RunOnUiThread(() =>
				{
					progressDialog.Dismiss();

					if (exception != null)
					{
						this.DisplayDialog(GetString(Resource.String.error), exception.Message, GetString(Resource.String.ok), delegate (object a, DialogClickEventArgs b)
						{
							if (exception.Type == WarehouseExceptionType.TransactionStatus)
							{
								var currentType = typeof(NewPOHeaderActivity);
								if (po.Type == EntityTypeEx.ItemReceipt)
								{
									currentType = typeof(ItemReceiptHeaderActivity);
								}

								Intent intentEx = new Intent(this, currentType);

								ActivityState.RemoveStatesUntilGetType(currentType.FullName);
								intentEx.AddFlags(ActivityFlags.ClearTop);

								StartActivity(intentEx);
							}
							else if (exception.Type == WarehouseExceptionType.LineNotFound || exception.Type == WarehouseExceptionType.LineLocked ||
								exception.Type == WarehouseExceptionType.DetailNotFound)
							{
								var returnIntent = new Intent();
								SetResult(Result.Canceled, returnIntent);
								Finish();
							}
							else if (exception.Type == WarehouseExceptionType.MoreThanOrdered)
							{
								if (refreshUI)
								{
									qtyET.Text = master.Pending.ToString();
								}
								else
								{
									var returnIntent = new Intent();
									SetResult(Result.Canceled, returnIntent);
									Finish();
								}
							}
						});

						return;
					}

					Done();
				});
			});
		}

		// Removes the edited line on a pool thread. On success Done still reports that line's id
		// as LastDetId. Errors are handled as on the add path, except that there is no
		// MoreThanOrdered case.
		void DeleteDetail()
		{
			var progressDialog = ProgressDialog.Show(this, "", "Loading", true);

			ThreadPool.QueueUserWorkItem(state =>
			{
				WarehouseException exception = null;

				try
				{
					DataAccessEx.DeletePODetail(po, detail, master.UniqueId);
				}
				catch (WarehouseException wex)
				{
					exception = wex;
				}
				catch (Exception ex)
				{
					Logger.CreateLog(ex);

					exception = new WarehouseException(WarehouseExceptionType.Error, "Error processing request.");
				}

				RunOnUiThread(() =>
				{
					progressDialog.Dismiss();

					if (exception != null)
					{
						this.DisplayDialog(GetString(Resource.String.error), exception.Message, GetString(Resource.String.ok), delegate (object a, DialogClickEventArgs b)
						{
							if (exception.Type == WarehouseExceptionType.TransactionStatus)
							{
								var currentType = typeof(NewPOHeaderActivity);
								if (po.Type == EntityTypeEx.ItemReceipt)
								{
									currentType = typeof(ItemReceiptHeaderActivity);
								}

								Intent intentEx = new Intent(this, currentType);

								ActivityState.RemoveStatesUntilGetType(currentType.FullName);
								intentEx.AddFlags(ActivityFlags.ClearTop);

								StartActivity(intentEx);
							}
							else if (exception.Type == WarehouseExceptionType.LineNotFound || exception.Type == WarehouseExceptionType.LineLocked)
							{
								var returnIntent = new Intent();
								SetResult(Result.Canceled, returnIntent);
								Finish();
							}
						});

						return;
					}

					Done();
				});
			});
		}

		// Called from the bin rows; the refresh rebinds every row so only the chosen bin's
		// checkbox is ticked.
		void Select(TargetSiteToTransfer t)
		{
			currentSite = t;

			adapter.NotifyDataSetChanged();
		}
	}
}
