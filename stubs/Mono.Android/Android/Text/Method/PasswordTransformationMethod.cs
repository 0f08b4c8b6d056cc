// Stand-in of Android's android.text.method.PasswordTransformationMethod: shows each character of the text as a dot.
namespace Android.Text.Method
{
	public partial interface ITransformationMethod
	{
		string GetTransformation(string source);
	}

	public partial class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
	{
		static readonly PasswordTransformationMethod instance = new PasswordTransformationMethod();

		public static PasswordTransformationMethod Instance => instance;

		public string GetTransformation(string source) => new string('\u2022', source != null ? source.Length : 0);
	}
}
