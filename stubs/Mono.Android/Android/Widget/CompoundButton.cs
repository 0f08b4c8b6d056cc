// Stand-in of Android's android.widget.CompoundButton family (CheckBox, RadioButton): a checked state that raises CheckedChange when it changes; a click toggles it.
using System;
using Android.Content;
using Android.Util;

namespace Android.Widget
{
	public partial class CompoundButton : Button
	{
		bool isChecked;
		bool broadcasting;
		IOnCheckedChangeListener listener;

		public CompoundButton(Context context) : base(context) { }

		public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public CompoundButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		internal event EventHandler<CheckedChangeEventArgs> CheckedChangeForGroup;

		public virtual bool Checked
		{
			get { return isChecked; }
			set
			{
				if (isChecked == value)
					return;
				isChecked = value;
				if (broadcasting)
					return;
				broadcasting = true;
				try
				{
					var args = new CheckedChangeEventArgs(value);
					listener?.OnCheckedChanged(this, value);
					CheckedChange?.Invoke(this, args);
					CheckedChangeForGroup?.Invoke(this, args);
				}
				finally
				{
					broadcasting = false;
				}
			}
		}

		public void SetChecked(bool value) { Checked = value; }

		public virtual void Toggle() { Checked = !Checked; }

		/// <summary>
		/// Always returns true here, whereas on Android PerformClick returns whether a click
		/// listener ran after the toggle.
		/// </summary>
		public override bool PerformClick()
		{
			Toggle();
			base.PerformClick();
			return true;
		}

		public void SetOnCheckedChangeListener(IOnCheckedChangeListener l) { listener = l; }

		public interface IOnCheckedChangeListener
		{
			void OnCheckedChanged(CompoundButton buttonView, bool isChecked);
		}

		public partial class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }

			public bool IsChecked { get; private set; }
		}
	}

	public partial class CheckBox : CompoundButton
	{
		public CheckBox(Context context) : base(context) { }

		public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public CheckBox(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
	}

	public partial class RadioButton : CompoundButton
	{
		public RadioButton(Context context) : base(context) { }

		public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public RadioButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

		// A radio button can be checked by a click but not unchecked.
		public override void Toggle()
		{
			if (!Checked)
				base.Toggle();
		}
	}
}
