/*
 * Provides a reusable base screen for a list shown in pages of 20 rows with a search bar and a
 * pager bar. The zero-based page number `index`, the item `count` and the search text in
 * `searchCriteria` are the shared state. Subclasses read this state to fill the list. A subclass
 * must call InitializeActivity after its layout is set, so the views are found and the handlers
 * are wired. Each navigation or search handler changes the state and then calls the RefreshButton
 * hook. Refresh then brings the pager labels and the Previous and Next buttons in line with
 * `index` and `count`.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DrameTia;
using Android.Views.InputMethods;

namespace BelnoLix.Activities
{
    [Activity(Label = "PagingActivity")]
    public class PagingActivity : ElmetroScanActivityEx
    {
        protected LinearLayout searchLayout;
        protected TextView searchedText;
        protected EditText searchBar;
        /// <summary>
        /// Stored in lower case when a search is submitted. It is reset to an empty string when the
        /// search is closed.
        /// </summary>
        protected string searchCriteria = "";
        protected ImageView searchClose;
        protected Button searchByButton;
        protected LinearLayout pagesLayout;
        protected Button previousButtton;
        protected Button nextButton;
        protected TextView firstPage;
        protected TextView points1;
        protected TextView currentPage;
        protected TextView points2;
        protected TextView lastPage;
        protected ScrollView scrollView;
        protected NonScrollListView listView;

        /// <summary>
        /// True only while the search bar is open for typing. SearchLayout_Click and
        /// SearchClose_Click check it so that a repeated tap does nothing.
        /// </summary>
        protected bool searching = false;
        /// <summary>
        /// This is the page size. Both LastIndex and Refresh divide `count` by it, so it must not
        /// be zero.
        /// </summary>
        protected int qtyToShow = 20;
        /// <summary>
        /// Zero-based current page. It is shown to the user as index + 1.
        /// </summary>
        protected int index = 0;
        protected int count = 0;

        /// <summary>
        /// Zero-based index of the last page, found by rounding count / qtyToShow up and
        /// subtracting one. With count 45 it is 2 - 0 = 2, and with count 40 it is 2 - 1 = 1. With
        /// count 0 it is -1, so `index &lt; LastIndex` fails and Next stays disabled.
        /// </summary>
        public int LastIndex
        {
            get
            {
                return (count / qtyToShow) - ((count % qtyToShow) > 0 ? 0 : 1);
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);            
        }

        /// <summary>
        /// Every FindViewById here searches the current content view, so the layout holding these
        /// ids must be set before this is called. OnCreate does not call it.
        /// </summary>
        protected virtual void InitializeActivity()
        {
            searchLayout = FindViewById<LinearLayout>(Resource.Id.searchLayout);
            searchedText = FindViewById<TextView>(Resource.Id.searchedText);
            searchBar = FindViewById<EditText>(Resource.Id.searchBar);
            searchClose = FindViewById<ImageView>(Resource.Id.searchClose);
            searchByButton = FindViewById<Button>(Resource.Id.searchByButton);
            pagesLayout = FindViewById<LinearLayout>(Resource.Id.pagesLayout);

            // Single-line mode makes the IME show an action key, and the EditorAction handler
            // below needs that key to run a search.
            searchBar.SetSingleLine(true);

            searchLayout.Click += SearchLayout_Click;
            searchClose.Click += SearchClose_Click;
            // On the IME Search action, this starts again at page 0 with the typed text in lower
            // case. It swaps the bar back for the read-only label, closes the keyboard and leaves
            // search mode. RefreshButton then lets the subclass reload using the new criteria.
            searchBar.EditorAction += (_, e) =>
            {
                if (e.ActionId == Android.Views.InputMethods.ImeAction.Search)
                {
                    index = 0;
                    searchCriteria = searchBar.Text.ToLower();

                    searchedText.Text = searchCriteria;
                    
                    searchedText.Visibility = ViewStates.Visible;
                    searchClose.Visibility = ViewStates.Gone;
                    searchBar.Visibility = ViewStates.Gone;
                    HideKeyBoard();

                    searching = false;
                    RefreshButton();
                }
            };

            listView = FindViewById<NonScrollListView>(Resource.Id.listView);
            previousButtton = FindViewById<Button>(Resource.Id.previousButtton);
            nextButton = FindViewById<Button>(Resource.Id.nextButton);
            firstPage = FindViewById<TextView>(Resource.Id.firstPage);
            points1 = FindViewById<TextView>(Resource.Id.points1);
            currentPage = FindViewById<TextView>(Resource.Id.currentPage);
            points2 = FindViewById<TextView>(Resource.Id.points2);
            lastPage = FindViewById<TextView>(Resource.Id.lastPage);

            
            previousButtton.Click += PreviousButtton_Click;
            nextButton.Click += NextButton_Click;
            firstPage.Click += FirstPage_Click;
            lastPage.Click += LastPage_Click;

            scrollView = FindViewById<ScrollView>(Resource.Id.scrollView);
        }

        /// <summary>
        /// Uses the same formula as LastIndex. It jumps straight to the final page: with count 45
        /// that sets index to 2.
        /// </summary>
        protected virtual void LastPage_Click(object sender, EventArgs e)
        {
            index = (count / qtyToShow) - ((count % qtyToShow) > 0 ? 0 : 1);
            // Scrolls back to the top so that the new page is seen from its first row. Every
            // navigation handler does this.
            scrollView.ScrollTo(0, 0);
            RefreshButton();
        }

        protected virtual void FirstPage_Click(object sender, EventArgs e)
        {			
            index = 0;
		    scrollView.ScrollTo(0, 0);
            RefreshButton();            
        }

        /// <summary>
        /// No bounds check is made here. Refresh disables nextButton once index reaches LastIndex,
        /// which keeps index in range.
        /// </summary>
        protected virtual void NextButton_Click(object sender, EventArgs e)
        {
            index++;
		    scrollView.ScrollTo(0, 0);
            RefreshButton(); 
        }

        /// <summary>
        /// Like NextButton_Click, this relies on Refresh disabling previousButtton when index is 0.
        /// </summary>
        protected virtual void PreviousButtton_Click(object sender, EventArgs e)
        {
            index--;
		    scrollView.ScrollTo(0, 0);
            RefreshButton();            
        }

        protected void HideKeyBoard()
        {
            InputMethodManager imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
            // Uses the search bar's window token, so the keyboard is closed for the window that
            // holds the search bar.
            imm.HideSoftInputFromWindow(searchBar.WindowToken, HideSoftInputFlags.None);
        }

        protected void ShowKeyBoard()
        {
            InputMethodManager imm = (InputMethodManager)this.GetSystemService(Context.InputMethodService);
            imm.ShowSoftInput(searchBar, ShowFlags.Implicit);
        }

        /// <summary>
        /// Only acts while the bar is open. It clears the criteria, the bar and the label, and goes
        /// back to page 0, so the subclass's refresh shows the full unfiltered list.
        /// </summary>
        protected virtual void SearchClose_Click(object sender, EventArgs e)
        {
            if (searching)
            {
                index = 0;
                searching = false;
                searchCriteria = "";

                searchedText.Text = searchBar.Text = searchCriteria;
                
                searchedText.Visibility = ViewStates.Visible;
                searchClose.Visibility = ViewStates.Gone;
                searchBar.Visibility = ViewStates.Gone;
                HideKeyBoard();

                RefreshButton();
            }
        }  

        /// <summary>
        /// Enters search mode. The list and the pager are set to Invisible rather than Gone, so
        /// they keep their space. They stay hidden until Refresh makes them visible again.
        /// </summary>
        protected virtual void SearchLayout_Click(object sender, EventArgs e)
        {
            if (!searching)
            {
                searchedText.Visibility = ViewStates.Gone;
                searchClose.Visibility = ViewStates.Visible;
                searchBar.Visibility = ViewStates.Visible;
                searching = true;
                searchBar.RequestFocus();
                ShowKeyBoard();
                listView.Visibility = ViewStates.Invisible;
                pagesLayout.Visibility = ViewStates.Invisible;
                
            }
        }

        /// <summary>
        /// Empty hook called after every page or search change. Subclasses override it to reload
        /// data and then update the pager. The optional `action` is ignored here.
        /// </summary>
        protected virtual void RefreshButton(Action action = null)
        {

        }

        protected virtual void Refresh()
        {
            // Unlike LastIndex, this is the page count and is one-based. With count 45 it is 2 + 1
            // = 3, so lastPageAux, the zero-based last page, is 2.
            var lastIndex = (count / qtyToShow) + ((count % qtyToShow) > 0 ? 1 : 0);
            var lastPageAux = lastIndex - 1;
            lastPage.Text = "  " + lastIndex.ToString() + "  ";
		    // Starts by showing the first-page label, the last-page label and both ellipses. The
		    // branches below then hide whichever ones are not needed.
		    firstPage.Visibility = points1.Visibility = ViewStates.Visible;
            lastPage.Visibility = points2.Visibility =  ViewStates.Visible;

            // With zero or one page there is nothing to jump to, so both end labels and both
            // ellipses are hidden.
            if (lastIndex == 1 || lastIndex == 0)
            {
                firstPage.Visibility = points1.Visibility = ViewStates.Gone;
                lastPage.Visibility = points2.Visibility = ViewStates.Gone;
            }
            else if (lastIndex == 2)
            {
                points1.Visibility = points2.Visibility = ViewStates.Gone;
                if (index == 0)
                {
                    firstPage.Visibility = ViewStates.Gone;
                }
                else
                {
                    lastPage.Visibility = ViewStates.Gone;
                }
            }
            else
            {
                // With three or more pages, an end label is hidden while it is the current page.
                // An ellipsis is hidden when the current page is right next to that end. For
                // example, with 5 pages on index 1, the pager reads "1  2 ... 5".
                if (index == 0)
                {
                    firstPage.Visibility = points1.Visibility = ViewStates.Gone;
                }
                else if (index == lastPageAux)
                {
                    lastPage.Visibility = points2.Visibility = ViewStates.Gone;
                }
                    
                if (index == 1)
                {
                    points1.Visibility = ViewStates.Gone;
                }

                if (index + 1 == lastPageAux)
                {
                    points2.Visibility = ViewStates.Gone;
                }
            }			             

            currentPage.Text = "  " + (index + 1).ToString() + "  ";

            previousButtton.Enabled = index > 0;
            // Compares against the zero-based LastIndex, not the page count computed above.
            nextButton.Enabled = index < LastIndex;

            listView.Visibility = ViewStates.Visible;
            // Also undoes the Invisible state set on entering search. The pager is shown only when
            // there is more than one page.
            pagesLayout.Visibility = lastIndex > 1 ? ViewStates.Visible : ViewStates.Invisible;     
        }
    }
}
