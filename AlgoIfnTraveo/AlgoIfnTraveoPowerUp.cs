/*
 * Switches the device on as a runnable operation. Run drives two pins low, asserts the board reset
 * through MBControl, then raises VCC and after it VIO to the voltages held in VccVoltage and
 * VioVoltage. Both voltages default to 3.3 in the constructor and can be changed before Run.
 * Unlike the power-down operation, this one reports itself as modifying the device.
 */
using System;
using System.Collections.ObjectModel;
using AlgoPhy;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;

namespace AlgoIfnTraveo;

[Serializable]
public class AlgoIfnTraveoPowerUp : IRun, IOperation
{
    /// <summary>
    /// Static, so one logger serves every instance of this class.
    /// </summary>
    protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

    private readonly VhdlMB3_V03Api _api;

    public float VccVoltage { get; set; }
    public float VioVoltage { get; set; }
    private bool _enabled = true;

    public AlgoIfnTraveoPowerUp(VhdlMB3_V03Api api)
    {
        this.VccVoltage = 3.3f;
        this.VioVoltage = 3.3f;
        this._api = api;
    }

    public void Run()
    {
        _api.SetPin("EX1", false);
        _api.SetPin("EX2", false);

        Logger.Info("Dut MBReset");
        // Reset is asserted while both supplies are still off, and VCC is raised before VIO.
        _api.MBControl(MBControlE.MB_RESET, true);
                
        _api.VccPowerUp(VccVoltage);

        _api.VioPowerUp(VioVoltage);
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

    public string Name => "Power Up";

    public bool ModifiesDevice => true;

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
