/*
 * Holds one order's date and finished flag, each property reading and writing its own backing
 * field.
 */
using System;

public class Order {
    #region FIELDS

    private DateTime _OrderDate;
    private Boolean _Finished;

    #endregion

    #region PROPERTIES

    public DateTime OrderDate {
        get { return this._OrderDate; }
        set { this._OrderDate = value;  }
    }
    public Boolean Finished {
        get { return this._Finished; }
        set { this._Finished = value;  }
    }
	
	#endregion
}
