/*
 * Records one cycle-count entry for a single product at a single site, inside the cycle count task
 * chosen on the previous screen. OnCreate resolves the site, the task (master) and an optional
 * existing counted line (detail) from intent extras. It then calls RefreshUi, which builds one
 * input row per product parameter and records each in parameterView; GetParameters later reads
 * those rows back in the same order. Save_Click validates the quantity and parameters, then
 * creates or updates the counted line on a worker thread, persists it with DataAccessEx.Count and
 * calls Done to return to the list screen. Scans of the same product add one to the quantity
 * field, and the undo button deletes the saved count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Java.IO;
using DrameTia;

namespace BelnoLix
{
	/// <summary>
	/// The intent filter lets other code open this screen by action name. Callers pass SiteIdIntent
	/// and MasterDetId, and may also pass DetailId and returnToProduct.
	/// </summary>
	[Activity (Label = "Count Product", LaunchMode = LaunchMode.SingleTop, MainLauncher = false, 
		ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.KeyboardHidden, ScreenOrientation = ScreenOrientation.Portrait, Exported = true)]
	[IntentFilter(new [] { "elmetro.CycleCountAdd" },
			Categories = new[] { "android.intent.category.DEFAULT" })]
	public class CycleCountAddActivity : ElmetroScanActivityEx
	{
		Button saveButton;
		Button undoButton;
		Button printLabelButton;
		TextView productName;
		TextView siteName;
		ImageView productImage;
		TableLayout parameterLayout;
		EditText qtyET;

		SiteEx location;
		CycleCountTask master;
		// Null means no line has been saved yet. Save_Click assigns the line it creates or finds,
		// so a second save on the same screen updates that line instead of adding another.
		CountedLine detail;
		// Holds one entry per parameter row, in the order RefreshUi creates them. GetParameters
		// walks this list, so its order decides the order of the returned values and which missing
		// mandatory field is reported first.
		List<Pview> parameterView = new List<Pview>();
		int siteId;
		int masterId;
		string detUniqueId;
		bool returnToProducts;
		// Pairs a product parameter with the view that edits it. The year, month and day fields
		// matter only for Date parameters, where the spinner handlers keep them current.
		class Pview
		{
			public ProductParameter ProdPrm { get; set; }
			public Android.Views.View View { get; set; }
			public int monthSelected = DateTime.Now.Month;
			public int daySelected = DateTime.Now.Day;
			public int yearSelected = DateTime.Now.Year;
		}


		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			InitializeActivity();

			// A missing extra gives 0 or null; returnToProducts is true for any value above 0.
			siteId = this.Intent.GetIntExtra("SiteIdIntent", 0);
			masterId = Intent.GetIntExtra ("MasterDetId", 0);
			returnToProducts = Intent.GetIntExtra ("returnToProduct", 0) > 0;
			detUniqueId = Intent.GetStringExtra ("DetailId");


			location = SiteEx.Find(siteId);


			// The task must be present in CycleCountTask.List, because RefreshUi and every handler
			// dereference master.
			master = CycleCountTask.List.FirstOrDefault (x => x.TaskDetailId == masterId);
			if (!string.IsNullOrEmpty (detUniqueId)) {
				// DetailId picks an existing counted line of this task to edit; without it the
				// screen starts a new count.
				detail = master.Details.FirstOrDefault (x => x.UniqueId == detUniqueId);
			}

			Intent.Dispose ();

			// RefreshUi sets the quantity to "1", so the stored quantity below must be written
			// after this call or it would be overwritten.
			RefreshUi ();

			// Undo is offered only for a line that has been counted, which shows as a CountedDate
			// other than DateTime.MinValue.
			if (detail != null && detail.CountedDate != DateTime.MinValue) {
				undoButton.Visibility = ViewStates.Visible;

				// Only lines whose Extrafields contain "finalized" show their saved quantity;
				// other existing lines open with the default of 1.
				if (detail.Extrafields.Contains ("finalized")) {
					qtyET.Text = detail.CountedQty.ToString ();
				}
			}
			else
				undoButton.Visibility = ViewStates.Gone;
		}

		void InitializeActivity ()
		{
			SetContentView(Resource.Layout.cyclecount_sku);

			RequestedOrientation = ScreenOrientation.Portrait;

			saveButton = FindViewById<Button>(Resource.Id.saveButton);
			saveButton.Click += Save_Click;

			productName = FindViewById<TextView>(Resource.Id.productNameTxt);
			siteName = FindViewById<TextView>(Resource.Id.labelsTxt);
			productImage = FindViewById<ImageView>(Resource.Id.productImageView);
			productImage.Click += ProductImage_Click;
			parameterLayout = FindViewById<TableLayout>(Resource.Id.parameterLayout);
			qtyET = FindViewById<EditText>(Resource.Id.qtyET);

			undoButton = FindViewById<Button>(Resource.Id.undoBtn);
			undoButton.Click += UndoButton_Click;

			printLabelButton = FindViewById<Button> (Resource.Id.printLabelButton);
			printLabelButton.Click += PrintLabelButton_Click;
		}

		void PrintLabelButton_Click (object sender, EventArgs e)
		{
			PrinterProvider.PrintLabelDocument (this, PrintLabel1);
		}

		// Builds one label and repeats it copies times, split into groups for the printer. A new
		// group starts when the current one already holds more than Config.MaxLabelToPrint labels.
		// With a maximum of 2 and 5 copies, the groups hold 3 and 2 labels. Returns an empty
		// string on success, or the failure text at the first group that does not print; any later
		// groups are skipped.
		string PrintLabel1 (int copies)
		{
			var printer = PrinterProvider.CurrentPrinter ();

			List<List<LabelEx>> labelGroup = new List<List<LabelEx>> ();
			var labels = new List<LabelEx> ();

			LabelEx label = null;
			// A saved line reuses its stored QR id and sales order. Otherwise the QR id is derived
			// from the current parameter values, with the product's base unit of measure and no
			// sales order.
			if (detail != null) {
				label = new LabelEx (detail.Product, 1, detail.UoM, detail.Parameters, detail.QrUniqueId, detail.SalesOrder);
			} else {
				var parameters = GetParameters ();
				var uniqueId = DataAccessEx.CreateQrUniqueId (parameters);
				label = new LabelEx (master.Product, 1, master.Product.UoMFamily.FirstOrDefault(x => x.IsBase), parameters, uniqueId, "");
			}

			for (int i = 0; i < copies; i++) {

				if (labels.Count > Config.MaxLabelToPrint) {
					labelGroup.Add (labels);
					labels = new List<LabelEx> ();
				}

				labels.Add (label);
			}

			labelGroup.Add (labels);

			foreach (var ls in labelGroup) {

				if (!printer.PrintLabel(ls, ZebraLabelType.ItemReceipt, 1))
					return GetString (Resource.String.FailedPrint);
			}

			return string.Empty;
		}

		void UndoButton_Click (object sender, EventArgs e)
		{
			// The deletion runs only after the user confirms; "No" does nothing.
			this.DisplayDialog (GetString (Resource.String.AreYouSure),
				"You are deleting the previous counts for this item. Are you sure you want to continue", false, GetString(Resource.String.yes), GetString(Resource.String.No), (a, b) => {

					var progressDialog = ProgressDialog.Show (this, "", "Loading", true);

					// The delete runs on a pool thread, and every UI change goes back through
					// RunOnUiThread. On success Done leaves the screen. A TransactionStatus error
					// returns to CycleCountActivity with ClearTop once the user dismisses the
					// message.
					ThreadPool.QueueUserWorkItem (state => {
						WarehouseException warehouseException = null;
						try {
							DataAccessEx.DeleteCountedDetail (detail);
						} catch (WarehouseException ex) {
							Logger.CreateLog (ex);
							warehouseException = ex;
						} finally {
							RunOnUiThread (() => {
								progressDialog.Dismiss ();

								if (warehouseException != null) {
									this.DisplayDialog (GetString (Resource.String.Attention), warehouseException.Message, GetString (Resource.String.Ok), (c, d) => {

										if (warehouseException.Type == WarehouseExceptionType.TransactionStatus) {
											Type curAct2 = typeof(CycleCountActivity);
											var intent2 = new Intent (this, curAct2);
											ActivityState.RemoveStatesUntilGetType (curAct2.FullName);
											intent2.AddFlags (ActivityFlags.ClearTop);
											this.StartActivity (intent2);
										}
									});
								} else {
									Done ();
								}
							});
						}
					});
				}, (a, b) => {
				});
		}

		void Save_Click (object sender, EventArgs e)
		{
			// Checks run in this order: empty quantity, then unparsable quantity, then parameters.
			// Each failure shows a dialog and stops without saving.
			if (string.IsNullOrEmpty (qtyET.Text)) {
				this.DisplayDialog (GetString (Resource.String.Attention), "The qty field cannot be empty. Please enter a valid value or go back to discard the changes.");
				return;
			}

			double qty = 0;
			if (!double.TryParse (qtyET.Text, out qty)) {
				this.DisplayDialog (GetString (Resource.String.Attention), "Invalid Qty.");
				return;
			}

			HideKeyBoard ();
			// GetParameters shows its own dialog for a missing mandatory value and returns null.
			var values = GetParameters();
			if (values == null)
				return;

			var progressDialog = ProgressDialog.Show (this, "", "Loading", true);

			ThreadPool.QueueUserWorkItem (state => {
				WarehouseException warehouseException = null;
				try
				{
					string qrUniqueId = "";
					int soli = 0;

					// An edited line keeps its QR id and Soli. A new count derives the QR id from
					// the entered parameters and reuses a line already in the task with the same
					// site and QR id and Soli 0, so counting identical parameters twice updates
					// one line.
					if (detail != null){
						qrUniqueId = detail.QrUniqueId;
						soli = detail.Soli;
					}
					else
					{
						qrUniqueId = DataAccessEx.CreateQrUniqueId(values);
						detail = master.Details.FirstOrDefault(x => x.Site.Id == siteId && x.QrUniqueId == qrUniqueId && x.Soli == 0);
					}

					// The expected quantity is the site's inventory for this product with the same
					// QR id.
					var inventoryList = DataAccessEx.GetInventoryForSiteProduct (siteId, master.Product.Id.ToString ()).Where (x => x.QRUniqueId == qrUniqueId);
					// Allocated products, or lines with a Soli, count only inventory with a
					// matching Soli; for a new allocated line that is Soli 0.
					if(soli > 0|| master.Product.ItemType == ProductType.Allocated)
						inventoryList = inventoryList.Where(x => x.Soli == soli);

					if (detail == null)
					{
						// A new line starts at the base unit, with Soli 0 and empty Extrafields.
						detail = new CountedLine
						{
							UniqueId = Guid.NewGuid().ToString(),
							Product = master.Product,
							Site = location,
							UoM = master.Product.UoMFamily.FirstOrDefault(x => x.IsBase),
							QrUniqueId = qrUniqueId,
							Parameters = values,
							ExpectedQty = inventoryList.Sum(x => x.Qty),
							CountedQty = qty,
							CountedDate = DateTime.Now,
							Extrafields = "",
							Soli = 0
						};

						// The line joins master.Details before DataAccessEx.Count runs, so it
						// stays in the task's list even if that call throws.
						master.Details.Add(detail);
					}
					else
					{
						// An existing line keeps its parameters and QR id; only the expected and
						// counted quantities and the count time change.
						detail.ExpectedQty = inventoryList.Sum(x => x.Qty);
						detail.CountedQty = qty;
						detail.CountedDate = DateTime.Now;
					}

					// Only a WarehouseException is caught here and shown to the user.
					DataAccessEx.Count(master, detail);

				}
				catch (WarehouseException ex)
				{
					Logger.CreateLog(ex);
					warehouseException = ex;
				}
				finally
				{
					// The finally block dismisses the progress dialog. It then shows the caught
					// error, or calls Done when none was caught.
					RunOnUiThread (() => {
						progressDialog.Dismiss ();

						if (warehouseException != null) {
							this.DisplayDialog (GetString (Resource.String.Attention), warehouseException.Message, GetString (Resource.String.Ok), (a, b) => {

								if (warehouseException.Type == WarehouseExceptionType.TransactionStatus) {
									Type curAct2 = typeof(CycleCountActivity);
									var intent2 = new Intent (this, curAct2);
									ActivityState.RemoveStatesUntilGetType (curAct2.FullName);
									intent2.AddFlags (ActivityFlags.ClearTop);
									this.StartActivity (intent2);
								}
							});
						} else {
							Done ();
						}
					});
				}
			});
		}

		// Returns to the by-location list, or the by-product list when the caller asked for it.
		// ActivityState entries above the target are removed and ClearTop is set, so that screen
		// is reused with the site, task and product ids.
		void Done ()
		{

			Type curAct = typeof(CycleCountByLocationActivity);

			if (returnToProducts)
				curAct = typeof (CycleCountByProductActivity);

			var intent2 = new Intent(this, curAct);
			ActivityState.RemoveStatesUntilGetType (curAct.FullName);
			intent2.AddFlags(ActivityFlags.ClearTop);
			intent2.PutExtra ("SiteIdIntent", siteId);
			intent2.PutExtra ("MasterDetId", masterId);
			intent2.PutExtra ("ProdIdIntent", master.Product.Id);
			this.StartActivity(intent2);
			this.Finish();
		}

		// Every key is reported as handled. Back asks whether to save: "Yes" runs Save_Click,
		// which leaves only after a successful save, and "No" closes without saving.
		public override bool OnKeyDown ([GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Back) {
				this.DisplayDialog (GetString (Resource.String.AreYouSure), "Do you want to save your changes?", false, GetString(Resource.String.yes), GetString(Resource.String.No), (a, b) => {
					Save_Click (null, null);
				}, (a, b) => {
					this.Finish ();
				});
			}
			return true;
		}

		protected void HideKeyBoard()
		{
			var inputMethodManager = (InputMethodManager)this.GetSystemService (Context.InputMethodService);
			inputMethodManager.HideSoftInputFromWindow (qtyET.WindowToken, HideSoftInputFlags.None);
		}


		// Opens the image screen only when the product has an image path.
		void ProductImage_Click (object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty (master.Product.Image))
				return;

			var intent = new Intent(this, typeof (NewProductImageActivity));
			intent.PutExtra ("ProdIdIntent", master.Product.Id);
			this.StartActivity (intent);
		}


		void RefreshUi()
		{
			productName.Text = master.Product.Name;

			// The image is loaded only if the path exists on the device; otherwise the no_prod
			// drawable is shown.
			if (!string.IsNullOrEmpty (master.Product.Image) && System.IO.File.Exists(master.Product.Image))
			{
				var imageuri = Android.Net.Uri.FromFile(new Java.IO.File(master.Product.Image));
				productImage.SetImageURI(imageuri);
			}
			else
			{
				productImage.SetImageResource(Resource.Drawable.no_prod);
			}

			siteName.Text = location.Name;
			qtyET.Text = "1";

			if (master.Product.ItemType == ProductType.Allocated)
			{
				// For allocated products with a sales order, builds a read-only row holding that
				// order number.
				if (detail != null && !string.IsNullOrEmpty (detail.SalesOrder)) {
					TableRow row = new TableRow (this);
					var trparams = new TableLayout.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
					trparams.TopMargin = 10;
					row.LayoutParameters = trparams;

					var tparam = new TableRow.LayoutParams (ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
					var vparam = new TableRow.LayoutParams (ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

					var textViewMandatory = new TextView (this);
					textViewMandatory.SetTextAppearance (Android.Resource.Style.TextAppearanceSmall);

					textViewMandatory.Text = "* ";
					textViewMandatory.SetTextColor (this.Resources.GetColor (Resource.Color.accent));
					textViewMandatory.LayoutParameters = tparam;
					row.AddView (textViewMandatory);

					var textViewName = new TextView (this);
					textViewName.SetTextAppearance (Android.Resource.Style.TextAppearanceSmall);
					
					textViewName.Text = "Sales Order:  ";
					textViewName.LayoutParameters = tparam;
					textViewName.Gravity = GravityFlags.Right | GravityFlags.CenterVertical;
					row.AddView (textViewName);

					var value = new EditText (this);
					value.LayoutParameters = vparam;
					row.AddView (value);
					value.Text = detail.SalesOrder;
					value.Enabled = false;
				}
			}



			// Rows are inserted from position 1 onward, after the first child the layout already
			// holds, keeping the product's parameter order.
			int index = 1;
			foreach (var item in master.Product.Parameters)
			{
				TableRow row = new TableRow(this);
				TableLayout.LayoutParams trparams = new TableLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
				trparams.TopMargin = 10;
				row.LayoutParameters = trparams;

				TableRow.LayoutParams tparam = new TableRow.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
				TableRow.LayoutParams vparam = new TableRow.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

				TextView textViewMandatory = new TextView(this);
				textViewMandatory.SetTextAppearance (Android.Resource.Style.TextAppearanceSmall);
		
				textViewMandatory.Text = "* ";
				textViewMandatory.SetTextColor(this.Resources.GetColor(Resource.Color.accent));
				textViewMandatory.LayoutParameters = tparam;
				// Invisible instead of Gone keeps the marker's width, so parameter names stay
				// aligned whether or not the parameter is mandatory.
				if (!item.Parameter.IsMandatory)
					textViewMandatory.Visibility = ViewStates.Invisible;

				row.AddView(textViewMandatory);

				TextView textViewName = new TextView(this);
				textViewName.SetTextAppearance (Android.Resource.Style.TextAppearanceSmall);
				
				textViewName.Text = item.Parameter.Name + ":  ";
				textViewName.LayoutParameters = tparam;
				textViewName.Gravity = GravityFlags.Right | GravityFlags.CenterVertical;
				row.AddView(textViewName);

				switch (item.Parameter.Type)
				{
				case ParameterType.Text:
					var valueTxt = new EditText(this);
					valueTxt.LayoutParameters = vparam;
					parameterView.Add(new Pview {ProdPrm = item, View = valueTxt});
					row.AddView(valueTxt);
					// master.Parameters is keyed by the lower-cased parameter name. A value fixed
					// by the task is shown and the field is disabled.
					if (master.Parameters.ContainsKey(item.Parameter.Name.ToLower()))
					{
						valueTxt.Text = master.Parameters[item.Parameter.Name.ToLower()];
						valueTxt.Enabled = false;
					}

					break;
				case ParameterType.Numeric:
					var valueNum = new EditText(this);
					valueNum.LayoutParameters = vparam;
					valueNum.InputType = InputTypes.NumberFlagDecimal;
					parameterView.Add(new Pview {ProdPrm = item, View = valueNum});
					row.AddView(valueNum);
					if (master.Parameters.ContainsKey(item.Parameter.Name.ToLower()))
					{
						valueNum.Text = master.Parameters[item.Parameter.Name.ToLower()];
						valueNum.Enabled = false;
					}
					break;
				case ParameterType.Selection:
					var value = new Button(this);
					value.SetBackgroundResource(Resource.Drawable.button_gray);
					value.SetTextColor (Color.Black);
					value.SetTypeface (value.Typeface, TypefaceStyle.Normal);
					value.SetPadding (40, 0, 40, 0);
					value.Gravity = GravityFlags.Left | GravityFlags.CenterVertical;
					value.LayoutParameters = vparam;
					parameterView.Add(new Pview {ProdPrm = item, View = value});
					row.AddView(value); 
					if (master.Parameters.ContainsKey(item.Parameter.Name.ToLower()))
					{
						// If the fixed value is not among the defaults, a default-value object is
						// built for it, so Tag is never null and GetParameters can read the value.
						var elm = item.DefaultValues.FirstOrDefault(x => x.Value == master.Parameters[item.Parameter.Name.ToLower()]) ?? new ParameterDefaultValue { ProdParamId = item.Id, Value = master.Parameters[item.Parameter.Name.ToLower()] };
						value.Text = elm.Value;
						value.Tag = elm;
						value.Text = master.Parameters[item.Parameter.Name.ToLower()];
						value.Enabled = false;
						value.SetTextColor(Color.Gray);
					}
					else if (item.DefaultValues.Count == 0)
					{
						value.Tag = new ParameterDefaultValue { ProdParamId = item.Id, Value = "" };
						value.Text = "";
					}
					else if (item.DefaultValues.Count == 1)
					{
						value.Tag = item.DefaultValues[0];
						value.Text = item.DefaultValues[0].Value;
					}

					// The chooser opens with nothing checked. Pressing OK without choosing keeps
					// the previous Tag and text.
					value.Click += (a, b) =>
					{
						AlertDialog.Builder builder = new AlertDialog.Builder(this);
						builder.SetTitle(item.Parameter.Name);
						var which = -1;
						builder.SetSingleChoiceItems(item.DefaultValues.Select(x => x.Value).ToArray(), which, (s1, e1) =>
						{
							which = e1.Which;
						});

						builder.SetCancelable(false);
						builder.SetPositiveButton(GetString(Resource.String.Ok), (s2, e2) =>
						{
							if (which > -1)
							{
								value.Tag = item.DefaultValues[which];
								value.Text = item.DefaultValues[which].Value;
							}
						});

						AlertDialog dialog = builder.Create();
						dialog.Show();
					};

					break;
				// Dates are stored as a tick count in text, which is the same form GetParameters
				// writes back.
				case ParameterType.Date:
					var innerView = new LinearLayout(this);
					innerView.Orientation = Orientation.Horizontal;
					innerView.LayoutParameters = vparam;

					

					var pView = new Pview{ProdPrm = item, View = innerView};
					parameterView.Add(pView);

					var date = DateTime.Today;
					if (master.Parameters.ContainsKey(item.Parameter.Name.ToLower()))
					{
						date = new DateTime(Convert.ToInt64(master.Parameters[item.Parameter.Name.ToLower()]));
						innerView.Enabled = false;
					}

					pView.yearSelected = date.Year;
					pView.monthSelected = date.Month;
					pView.daySelected = date.Day;


					var monthSpinner = new Spinner(this);
					monthSpinner.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
					innerView.AddView (monthSpinner);

					var monthItems = new List<string>() {"January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
					var monthAdapter = new ArrayAdapter<string> (this, Resource.Layout.simple_spinner_dropdown_item, monthItems);
					monthAdapter.SetDropDownViewResource (Android.Resource.Layout.SimpleSpinnerDropDownItem);
					monthSpinner.Adapter = monthAdapter;
					monthSpinner.SetSelection (pView.monthSelected - 1);

					LinearLayout.LayoutParams dayParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
					dayParams.LeftMargin = 10;
					var daySpinner = new Spinner(this);
					daySpinner.LayoutParameters = dayParams;
					innerView.AddView (daySpinner);
					var dayItems = new List<string>();

					var yearSpinner = new Spinner(this);
					yearSpinner.LayoutParameters = dayParams;
					innerView.AddView(yearSpinner);

					var currentYear = DateTime.Now.Date.Year;
					var yearItems = new List<string>();
					// If the current year is Y, the list runs from Y-10 to Y+9, twenty entries.
					for (int i = currentYear - 10; i < currentYear + 10; i++)
					{
						yearItems.Add(i.ToString());
					}

					// The spaces are padding for display only; the year handler trims them before
					// parsing.
					var years = yearItems.Select(x => " " + x + " ").ToList();
					var yearAdapter = new ArrayAdapter<string>(this, Resource.Layout.simple_spinner_dropdown_item, years);
					yearAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
					yearSpinner.Adapter = yearAdapter;
					yearSpinner.SetSelection (yearItems.FindIndex (x => x == pView.yearSelected.ToString ()));
					// Reads the month from the spinner's item id, which is its position, and
					// rebuilds the day list for that month and year. A chosen day past the month's
					// end is clamped: day 31 with a 28-day February becomes 28.
					EventHandler<AdapterView.ItemSelectedEventArgs> rebuildDays = (a, b) => 
					{
						long currentlyItem = monthSpinner.SelectedItemId;
						pView.monthSelected = (int) (currentlyItem + 1);

						int daysInMonth = DateTime.DaysInMonth(pView.yearSelected, pView.monthSelected);
						if (daysInMonth == 0)
							return;

						dayItems.Clear();
						for (int i = 1; i <= daysInMonth; i++)
						{
							dayItems.Add(i.ToString());
						}

						if (daysInMonth < pView.daySelected)
							pView.daySelected = daysInMonth;

						var days = dayItems.Select(x => "  " + x + "  ").ToList();
						var adapter = new ArrayAdapter<string>(this, Resource.Layout.simple_spinner_dropdown_item, days);
						adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
						daySpinner.Adapter = adapter;
						// Replacing the adapter and selecting a day fires the day handler, which
						// copies the selection back into daySelected.
						daySpinner.SetSelection(pView.daySelected - 1);
					};
					monthSpinner.ItemSelected += rebuildDays;

					// A year change also rebuilds the days, because February's length depends on
					// the year.
					yearSpinner.ItemSelected += (a, b) => 
					{
						var yearstr = yearSpinner.SelectedItem.ToString().Trim();
						pView.yearSelected = Convert.ToInt32(yearstr);
						rebuildDays(a, b);
					};

					daySpinner.ItemSelected += (a, b) => 
					{
						var daystr = daySpinner.SelectedItem.ToString().Trim();
						pView.daySelected = Convert.ToInt32(daystr);
					};

					row.AddView(innerView);

					break;
				}

				// Hidden rows stay in parameterView, so their values are still collected and
				// checked.
				if (!item.Parameter.IsVisible)
					row.Visibility = ViewStates.Gone;

				parameterLayout.AddView(row, index);
				index++;
			}

			qtyET.SetSelectAllOnFocus (true);
			qtyET.RequestFocus ();
		}

		// Returns one value per row, in row order, or null after showing a dialog for the first
		// mandatory row left empty.
		List<ParameterValue> GetParameters()
		{
			List<ParameterValue> values = new List<ParameterValue>();
			foreach (var item in parameterView)
			{
				switch (item.ProdPrm.Parameter.Type)
				{
				case ParameterType.Text:

					var val = (item.View as EditText).Text;
					if (item.ProdPrm.Parameter.IsMandatory && string.IsNullOrEmpty(val))
					{
						this.DisplayDialog(GetString(Resource.String.Attention), "The " + item.ProdPrm.Parameter.Name + " is mandatory");
						return null;
					}

					values.Add(new ParameterValue { ProductParameterId = item.ProdPrm.Id, Value = val });
					break;
				case ParameterType.Numeric:
					double numVal;
					// A failed parse leaves 0, so a mandatory numeric entry that is empty,
					// unparsable or zero counts as missing; an optional one is stored as "0".
					double.TryParse((item.View as EditText).Text, out numVal);
					if (numVal == 0 && item.ProdPrm.Parameter.IsMandatory)
					{
						this.DisplayDialog(GetString(Resource.String.Attention), "The " + item.ProdPrm.Parameter.Name + " is mandatory");
						return null;
					}

					values.Add(new ParameterValue { ProductParameterId = item.ProdPrm.Id, Value = numVal.ToString() });
					break;
				case ParameterType.Selection:

					var selectioVal = item.View.Tag as ParameterDefaultValue;

					if (selectioVal == null && item.ProdPrm.Parameter.IsMandatory)
					{
						this.DisplayDialog(GetString(Resource.String.Attention), "The " + item.ProdPrm.Parameter.Name + " is mandatory");
						return null;
					}

					values.Add(new ParameterValue { ProductParameterId = item.ProdPrm.Id, Value = selectioVal == null ? "" : selectioVal.Value });

					break;
				case ParameterType.Date:
					// The day is always valid here, because the spinner handlers clamp it to the
					// chosen month.
					DateTime date = new DateTime(item.yearSelected, item.monthSelected, item.daySelected);
					values.Add(new ParameterValue { ProductParameterId = item.ProdPrm.Id, Value = date.Ticks.ToString() });
					break;
				}
			}

			return values;
		}

		// Runs on the UI thread. The scanned text must resolve to the task's product, and each
		// matching scan adds 1 to the quantity field. Because the field starts at 1, the first
		// scan shows 2. Text that cannot be converted throws, and ManageException handles it.
		// Every path releases the scanner exactly once.
		public override void OnDecodeData (object sender, EventArgs e)
		{
			RunOnUiThread (() => {
				Logger.CreateLog ("CycleCountAddProductActivity OnDecodeData");

				try {

					SetScannerWorking ();

					var sweepedData = (string)sender;

					var product = this.FindScannedProductEx (sweepedData);

					if (product == null) {	
						this.DisplayDialog (GetString (Resource.String.Attention), "Product not found");
						ReleaseScanner ();
						return;
					}

					if (product.Id != master.Product.Id) {	
						this.DisplayDialog (GetString (Resource.String.Attention), "You have scanned the wrong item.");
						ReleaseScanner ();
						return;
					}

					var qty = string.IsNullOrEmpty (qtyET.Text) ? 0 : Convert.ToDouble (qtyET.Text);

					qty += 1;

					qtyET.Text = qty.ToString ();

				} catch (Exception ex) {
					ActivityExtensionMethods.ManageException (ex);
				}

				ReleaseScanner ();
			});
		}

		// Same as OnDecodeData, but for QR codes. The decoder must be valid and not a bin code,
		// and its product id must match the task's product.
		public override void OnDecodeDataQR(object sender, EventArgs e)
		{
			RunOnUiThread(() => {
				Logger.CreateLog("CycleCountAddProductActivity OnDecodeData");

				try
				{
					SetScannerWorking();

					var dec = sender as BarcodeDecoder;

					if (!dec.IsValid)
					{
						this.DisplayDialog(GetString(Resource.String.Attention), "The scanned barcode is not in the correct format");
						ReleaseScanner();
						return;
					}

					if (dec.IsBin)
					{
						this.DisplayDialog(GetString(Resource.String.Attention), "Please scan the item barcode.");
						ReleaseScanner();
						return;
					}

					var product = ProductEx.Find(dec.ProductId);
					if (product == null)
					{
						this.DisplayDialog(GetString(Resource.String.Attention), "Product not found");
						ReleaseScanner();
						return;
					}

					if (product.Id != master.Product.Id)
					{
						this.DisplayDialog(GetString(Resource.String.Attention), "You have scanned the wrong item.");
						ReleaseScanner();
						return;
					}

					var qty = string.IsNullOrEmpty(qtyET.Text) ? 0 : Convert.ToDouble(qtyET.Text);

					qty += 1;

					qtyET.Text = qty.ToString();

				}
				catch (Exception ex)
				{
					ActivityExtensionMethods.ManageException(ex);
				}

				ReleaseScanner();
			});
		}

	}
}
