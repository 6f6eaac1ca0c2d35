/*
 * Holds static entry flags, running Initialization from the static constructor.
 */
using Builtin.Common;
using UnityEngine;

public class G : DebugConstants<G>
{
    public static bool isEnteredFromTitle;
    static G()
    {
	Initialization();
    }

    public static bool isEnteredFromOther
    {
	get => _isEnteredFromOther;
	// While isEnteredFromTitle is true, any assignment stores false.
	set
	{
	    if (isEnteredFromTitle)
	    {
		_isEnteredFromOther = false;
		return;
	    }
	    _isEnteredFromOther = value;
	}
    }

    private static bool _isEnteredFromOther;
    
    public static bool disableGiftCode;

}  // class G
