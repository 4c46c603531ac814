/*
 * Switches the device off as a runnable operation. Run drives four pins low through the FPGA board
 * API, then removes the core supply and after it the I/O supply. The operation members report a
 * fixed name, a non-optional status and no device modification, and return no data.
 */
using System;
using System.Collections.ObjectModel;
using AlgoPhy;
using DataIO.Viper.DriverInterface.Driver;

namespace AlgoIfnTraveo;

[Serializable]
public class AlgoIfnTraveoPowerDown : IRun, IOperation
{
    private readonly VhdlMB3_V03Api _api;
    /// <summary>
    /// Starts true in the constructor and changes only through Enabled.
    /// </summary>
    private bool _enabled;

    public AlgoIfnTraveoPowerDown(VhdlMB3_V03Api api)
    {
        this._api = api;
        this._enabled = true;
    }

    public void Run()
    {
        _api.SetPin("EX1", false);
        _api.SetPin("EX2", false);
        _api.SetPin("EX17", false);
        _api.SetPin("EX9", false);

        // The pins are already low when VCC drops, and VIO follows VCC; keep this order when
        // adding pins or supplies.
        _api.VccPowerDown();
        _api.VioPowerDown();
    }


    #region IOperation members

    public bool Validate(Collection<DriverValidationError> errors)
    {
        return true;
    }

    public bool Optional
    {
        get { return false; }
    }

    public bool Enabled
    {
        get { return _enabled; }
        set { _enabled = value; }
    }

    public string Name => "Power Down";

    public bool ModifiesDevice => false;

    public bool RunSerial => false;

    #endregion

    #region IDriverOperation members

    public virtual bool Test(Collection<DriverValidationError> errors)
    {
        return false;
    }

    public byte[] GetData(byte[] dat)
    {
        return null;
    }

    public byte[] PutData(byte[] dat)
    {
        return null;
    }

    public string Get(string msg)
    {
        return null;
    }

    public string Put(string cmd)
    {
        return null;
    }

    #endregion
}
