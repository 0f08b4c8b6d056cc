using Java.Interop;

[assembly: JavaLibraryReference ("SpinKitJava.dll")]
