/*
 * Holds one setting's name, group, value and encrypt flag as plain settable properties; the
 * parameterless constructor leaves them null and false until they are set.
 */
namespace EvroRia.Settings
{
  public class SettingInformation
  {
    private string name;
    private string group;
    private object obj;
    private bool encrypt;

    public string Name
    {
      get { return this.name; }
      set { this.name = value; }
    }

    public string Group
    {
      get { return this.group; }
      set { this.group = value; }
    }

    public object Obj
    {
      get { return this.obj; }
      set { this.obj = value; }
    }

    public bool Encrypt
    {
      get { return this.encrypt; }
      set { this.encrypt = value; }
    }

    public SettingInformation()
    {
    }

    /// <summary>
    /// Sets all four fields at once and checks none of the arguments.
    /// </summary>
    public SettingInformation(string name, string group, object obj, bool encrypt)
    {
      this.name = name;
      this.group = group;
      this.obj = obj;
      this.encrypt = encrypt;
    }
  }
}
