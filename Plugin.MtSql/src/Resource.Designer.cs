namespace Plugin.MtSql
{
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
  public partial class Resource
  {
    static Resource()
    {
      global::Android.Runtime.ResourceIdManager.UpdateIdValues();
    }
    public partial class Attribute
    {

      static Attribute()
      {
        global::Android.Runtime.ResourceIdManager.UpdateIdValues();
      }

      private Attribute()
      {
      }
    }
  }
}
