/// <summary>
/// Holds a result as four string properties, code, msg, data and success, each a plain get/set over
/// its own field; unset values stay null.
/// </summary>
public class ErrMsg
{
    private string _code;
    private string _msg;
    private string _data;
    private string _success;

   public ErrMsg()
    {
       
    }
    public string code
    {
        get { return _code; }
        set { _code = value; }
    }

    public string msg
    {
        get { return _msg; }
        set { _msg = value; }
    }
    public string data
    {
        get { return _data; }
        set { _data = value; }
    }

    public string success
    {
        get { return _success; }
        set { _success = value; }
    }
}
