/*
 * Shows a product's name, image and label parameters as a form, then prints labels built from the
 * values entered. OnCreate finds the product id in the launching intent or in saved activity state
 * and loads the product. It then builds one table row per parameter and records each editor in
 * parameterView. Date parameters get month, day and year spinners whose handlers keep the matching
 * Pview's selected fields up to date. When Print is tapped, PrintLabels is handed to the printer
 * provider; it checks mandatory values, builds the value list and a unique id, and sends the label
 * to the current printer with the unit chosen in the unit dialog.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DrameTia;
using Android.Views;

namespace BelnoLix
{
	/// <summary>
	/// Any intent with the action "elmetro.PrintLabel" can start this activity. Orientation, screen
	/// size and locale changes are handled in place, so they do not recreate the activity or
	/// rebuild the parameter rows.
	/// </summary>
	[Activity(Label = "Create Label", MainLauncher = false, LaunchMode = LaunchMode.SingleTop, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Locale, ScreenOrientation = ScreenOrientation.Portrait,
        Exported = true)]
    [IntentFilter(new string[] { "elmetro.PrintLabel" }, Categories = new[] { "android.intent.category.DEFAULT" })]
    public class NewPrintLabelActivity : ElmetroActivityEx, Android.App.DatePickerDialog.IOnDateSetListener
    {
        TextView productName;
        ImageView productImage;
        EditText qtyET;
        TableLayout parameterLayout;
        Button print;
        Button uomButton;

        // Holds one entry per parameter that got an editor, in row order. PrintLabels reads the
        // values back from this list.
        List<Pview> parameterView = new List<Pview>();

        int productId;
        ProductEx product;

        // Pairs a product parameter with its editor view. The three selected fields are used only
        // by Date parameters; month and day count from 1.
        private class Pview
        {
            public ProductParameter Parameter { get; set; }
            public View View { get; set; }
            public int monthSelected = DateTime.Now.Month;
            public int daySelected = DateTime.Now.Day;
            public int yearSelected = DateTime.Now.Year;
        }

        // t holds the tag of the date button clicked last, so OnDateSet knows which button to
        // update. The dialog is created on the first click and reused after that.
        DatePickerDialogFragment dialog;
        T t;
        // Stays null until the user picks a unit in the unit dialog, and is passed to LabelEx
        // either way.
        UnitOfMeasure currentUom;

        // Derives from Java.Lang.Object so that it can be stored in a view's Tag. A Date equal to
        // DateTime.MinValue means no date has been chosen yet.
        class T : Java.Lang.Object
        {
            public Button DatePicker { get; set; }
            public DateTime Date { get; set; }

            public DateTime MinDate { get; set; }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            InitializeActivity();

            // The value 0 means the extra is missing. In that case the id saved in this activity's
            // state under the same key is used instead.
            productId = Intent.GetIntExtra("ProdIdIntent", 0);

            if (productId == 0)
            {
                ActivityState state = ActivityState.GetState(GetType().FullName);
                if (state != null && state.State.ContainsKey("ProdIdIntent"))
                    productId = Convert.ToInt32(state.State["ProdIdIntent"]);
            }

            product = ProductEx.Find(productId);

            // A product with no unit family gets no unit row, so the unit dialog cannot be opened
            // and currentUom stays null.
            if (product.UoMFamily.Count == 0)
            {
                var row = FindViewById<TableRow>(Resource.Id.uomLayout);
                row.Visibility = ViewStates.Gone;
            }

            productName.Text = product.Name;

            // Uses the stored image only if the path is non-empty and the file exists; otherwise a
            // placeholder drawable is shown.
            if (!string.IsNullOrEmpty(product.Image) && File.Exists(product.Image))
            {
                Android.Net.Uri imageUri = Android.Net.Uri.FromFile(new Java.IO.File(product.Image));
                productImage.SetImageURI(imageUri);
            }
            else
                productImage.SetImageResource(Resource.Drawable.ic_no_picture);

            qtyET.Text = "1";

            var parameters = product.Parameters;

            foreach (var p in parameters)
            {
                TableRow row = new TableRow(this);
                var param = new TableLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                param.TopMargin = 10;
                row.LayoutParameters = param;

                // The left cells fill the row height, so their vertical centering lines the name
                // up with a taller editor.
                TableRow.LayoutParams paramsRowLeft = new TableRow.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
                TableRow.LayoutParams paramsRow = new TableRow.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

                TextView star = new TextView(this);
                star.SetTextAppearance(Android.Resource.Style.TextAppearanceSmall);
                star.Text = "* ";
                star.SetTextColor(Resources.GetColor(Resource.Color.redColor));
                star.LayoutParameters = paramsRowLeft;
                // The star is hidden as Invisible rather than Gone, so it still takes up space and
                // every name label keeps the same left offset.
                if (!p.Parameter.IsMandatory)
                    star.Visibility = ViewStates.Invisible;
                row.AddView(star);

                TextView tv = new TextView(this);
                tv.SetTextAppearance(Android.Resource.Style.TextAppearanceSmall);
                tv.Text = p.Parameter.Name + ":  ";
                tv.LayoutParameters = paramsRowLeft;
                tv.Gravity = GravityFlags.Right | GravityFlags.CenterVertical;
                row.AddView(tv);

                // A parameter of any other type gets only the star and its name. It gets no Pview
                // entry, so PrintLabels skips it.
                switch (p.Parameter.Type)
                {
                    case ParameterType.Text:
                        var textView = new EditText(this);
                        textView.LayoutParameters = paramsRow;
                        parameterView.Add(new Pview() { Parameter = p, View = textView });
                        row.AddView(textView);
                        break;
                    case ParameterType.Numeric:
                        var numericView = new EditText(this);
                        numericView.LayoutParameters = paramsRow;
                        numericView.InputType = Android.Text.InputTypes.NumberFlagDecimal;
                        parameterView.Add(new Pview() { Parameter = p, View = numericView });
                        row.AddView(numericView);
                        break;
                    case ParameterType.Date:
                        var pView = new Pview() { Parameter = p };
                        parameterView.Add(pView);

                        List<string> monthItems = new List<string>() { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
                        List<string> year = new List<string>();
                        List<string> dayItems = new List<string>();

                        DateTime date = DateTime.Now.Date;
                        int dateYear = date.Year;

                        // Fills twenty years around the current one. For a current year Y, the
                        // list runs from Y-10 to Y+9.
                        for (int i = dateYear - 10; i < dateYear + 10; i++)
                            year.Add(i.ToString());

                        LinearLayout mainDateLayout = new LinearLayout(this);
                        mainDateLayout.Orientation = Orientation.Horizontal;
                        mainDateLayout.LayoutParameters = paramsRow;

                        pView.View = mainDateLayout;

                        // A date parameter starts as today.
                        DateTime selectedDate = DateTime.Today;
                        pView.yearSelected = selectedDate.Year;
                        pView.monthSelected = selectedDate.Month;
                        pView.daySelected = selectedDate.Day;

                        Spinner monthSpinner = new Spinner(this);
                        monthSpinner.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
                        mainDateLayout.AddView(monthSpinner);

                        var adapter = new ArrayAdapter<string>(this, Resource.Layout.dialog_task_spinner_item, monthItems);
                        adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                        monthSpinner.Adapter = adapter;
                        // Spinner positions count from 0, so month 3 is selected at position 2.
                        monthSpinner.SetSelection(pView.monthSelected - 1);

                        var p5 = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent);
                        p5.LeftMargin = 10;

                        Spinner daySpinner = new Spinner(this);
                        daySpinner.LayoutParameters = p5;
                        mainDateLayout.AddView(daySpinner);


                        Spinner yearSpinner = new Spinner(this);
                        yearSpinner.LayoutParameters = p5;
                        mainDateLayout.AddView(yearSpinner);

                        // Year strings are padded with spaces for display. The handlers Trim them
                        // before parsing, and FindIndex searches the unpadded list.
                        var yearAdapter = new ArrayAdapter<string>(this, Resource.Layout.dialog_task_spinner_item, year.Select(x => " " + x + " ").ToList());
                        yearAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                        yearSpinner.Adapter = yearAdapter;
                        yearSpinner.SetSelection(year.FindIndex(x => x == pView.yearSelected.ToString()));

                        // Rebuilds the day list for the selected month and year. If the day would
                        // go past the end of the month, it is clamped. Example: with day 31
                        // selected, choosing February in a non-leap year gives 28 days, and
                        // daySelected becomes 28. The day spinner gets an adapter only when this
                        // handler runs.
                        EventHandler<AdapterView.ItemSelectedEventArgs> rebuildDays = (a, b) =>
                        {
                            // An ArrayAdapter reports each item's position as its id, so id + 1 is
                            // the month number.
                            long id = monthSpinner.SelectedItemId;

                            pView.monthSelected = (int)id + 1;
                            int days = DateTime.DaysInMonth(pView.yearSelected, pView.monthSelected);

                            if (days == 0)
                                return;

                            dayItems.Clear();

                            for (int i = 1; i <= days; i++)
                                dayItems.Add(i.ToString());

                            if (days < pView.daySelected)
                                pView.daySelected = days;

                            var adapter2 = new ArrayAdapter<string>(this, Resource.Layout.dialog_task_spinner_item, dayItems.Select(x => "  " + x + "  ").ToList());
                            adapter2.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                            daySpinner.Adapter = adapter2;
                            daySpinner.SetSelection(pView.daySelected - 1);
                        };
                        monthSpinner.ItemSelected += rebuildDays;

                        // A year change reruns rebuildDays because February's length depends on
                        // the year. For example, moving off a leap year while day 29 of February
                        // is selected clamps the day to 28.
                        yearSpinner.ItemSelected += (a, b) =>
                        {
                            pView.yearSelected = Convert.ToInt32(yearSpinner.SelectedItem.ToString().Trim());
                            rebuildDays(a, b);
                        };

                        daySpinner.ItemSelected += (a, b) =>
                        {
                            pView.daySelected = Convert.ToInt32(daySpinner.SelectedItem.ToString().Trim());
                        };


                        row.AddView(mainDateLayout);

                        break;
                }

                parameterLayout.AddView(row);
            }


            // The intent is disposed once its extra has been read. Nothing later in this class
            // reads it again.
            Intent.Dispose();
        }

        void InitializeActivity()
        {
            SetContentView(Resource.Layout.newPrintLabel);
            RequestedOrientation = ScreenOrientation.Portrait;

            productName = FindViewById<TextView>(Resource.Id.tvProductName);
            productImage = FindViewById<ImageView>(Resource.Id.productImage);
            qtyET = FindViewById<EditText>(Resource.Id.qtyEditText);
            uomButton = FindViewById<Button>(Resource.Id.uomButton);
            parameterLayout = FindViewById<TableLayout>(Resource.Id.parameterLayout);
            print = FindViewById<Button>(Resource.Id.buttonPrint);

            print.Click += Print_Click;
            uomButton.Click += UomButton_Click;

            qtyET.SetSelectAllOnFocus(true);
        }

        void Print_Click(object sender, EventArgs e)
        {
            PrinterProvider.PrintLabelDocument(this, PrintLabels);
        }

        // Returns an empty string when the printer accepts the labels, and a message otherwise.
        // The first mandatory parameter found empty stops the loop with its message, so nothing is
        // printed.
        string PrintLabels(int copies)
        {
            double qty = 0;

            // Text that does not parse leaves the quantity at 0.
            double.TryParse(qtyET.Text, out qty);

            var parameterValueList = new List<ParameterValue>();

            foreach (var p in parameterView)
            {
                switch (p.Parameter.Parameter.Type)
                {
                    case ParameterType.Text:
                        var value = (p.View as EditText).Text;
                        if (p.Parameter.Parameter.IsMandatory && string.IsNullOrEmpty(value))
                            return "The " + p.Parameter.Parameter.Name + " is mandatory";

                        parameterValueList.Add(new ParameterValue()
                        {
                            ProductParameterId = p.Parameter.Id,
                            Value = value
                        });
                        break;
                    case ParameterType.Numeric:
                        double intValue;
                        double.TryParse((p.View as EditText).Text, out intValue);
                        // For a mandatory numeric parameter, an entry of 0 or text that does not
                        // parse both count as missing.
                        if (p.Parameter.Parameter.IsMandatory && intValue == 0)
                            return "The " + p.Parameter.Parameter.Name + " is mandatory";

                        parameterValueList.Add(new ParameterValue()
                        {
                            ProductParameterId = p.Parameter.Id,
                            Value = intValue.ToString()
                        });
                        break;
                    case ParameterType.Date:
                        // Because rebuildDays clamps the day, these spinner values always form a
                        // valid date. The date is stored as its Ticks count in text form.
                        DateTime intDateValue = new DateTime(p.yearSelected, p.monthSelected, p.daySelected);
                        parameterValueList.Add(new ParameterValue()
                        {
                            ProductParameterId = p.Parameter.Id,
                            Value = intDateValue.Ticks.ToString()
                        });
                        break;
                }
            }

            // The unique id is made from the collected parameter values before the label is built.
            string printUniqeId = DataAccessEx.CreateQrUniqueId(parameterValueList);

            var label = new LabelEx(product, qty, currentUom, parameterValueList, printUniqeId);

            List<LabelEx> labelList = new List<LabelEx>();

            // The same LabelEx instance is added once per copy. With a copy count of 0 the list is
            // empty.
            for(int i=0; i < copies; i++)
            {
                labelList.Add(label);
            }

            IPrinter printer = PrinterProvider.CurrentPrinter();

            // The number of copies is carried by the length of the list; the count argument here
            // is always 1.
            if (!printer.PrintLabel(labelList, ZebraLabelType.ItemReceipt, 1))
                return GetString(Resource.String.error_label_print);
            else
                return string.Empty;
        }

        void UomButton_Click(object sender, EventArgs e)
        {
            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetTitle(GetString(Resource.String.select_item_of_list));

            // A Which of -1 does not index into the unit family, so it leaves the current unit
            // unchanged.
            builder.SetItems(product.UoMFamily.Select(x => x.Name).ToArray(), (s, e1) =>
            {
                if (e1.Which != -1)
                {
                    currentUom = product.UoMFamily[e1.Which];
                    uomButton.Text = currentUom.Name;
                }
            });

            // With the dialog not cancelable, neither Back nor a tap outside dismisses it; it
            // closes when an item is selected.
            builder.SetCancelable(false);

            AlertDialog alert = builder.Create();
            alert.Show();
        }

        // Expects a Button whose Tag is a T. When no date has been set, the dialog opens on the
        // current time. On later clicks only the reused dialog's Date changes, so its minimum date
        // stays the one from the first click.
        void DatePicker_Click(Object sender, EventArgs e)
        {
            t = (sender as Button).Tag as T;

            DateTime date = t.Date == DateTime.MinValue ? DateTime.Now : t.Date;

            if (dialog == null)
            {
                dialog = new DatePickerDialogFragment(this, date, this, t.MinDate);
            }
            else
            {
                dialog.Date = date;
            }

            dialog.Show(FragmentManager, null);
        }

        public void OnDateSet(DatePicker view, int year, int month, int dayOfMonth)
        {
            // The picker's month counts from 0, so it is shifted by one to build the DateTime.
            DateTime d = new DateTime(year, month + 1, dayOfMonth);

            if (t != null)
            {
                t.DatePicker.Text = d.ToShortDateString();
                t.Date = d;
            }
        }

        // Disposes the widget wrappers held in fields and clears the fields after the base
        // teardown, then forces a garbage collection.
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (productName != null) { productName.Dispose(); }
            productName = null;
            if (qtyET != null) { qtyET.Dispose(); }
            qtyET = null;
            if (uomButton != null) { uomButton.Dispose(); }
            uomButton = null;
            if (print != null) { print.Dispose(); }
            print = null;

            System.GC.Collect();
        }

        // Back restarts StartPrintLabelActivity with ClearTop, which finishes activities stacked
        // above it. The method returns true for every key, so each key press is reported as
        // handled.
        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                Type lastActivity = typeof(StartPrintLabelActivity);

                Intent intent = new Intent(this, lastActivity);
                intent.AddFlags(ActivityFlags.ClearTop);
                StartActivity(intent);
            }

            return true;
        }
    }
}
