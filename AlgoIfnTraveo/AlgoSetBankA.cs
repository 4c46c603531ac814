/*
 * Selects bank A on the two main flash regions. Run sends "SelectBankALarge" to the first three
 * operations of MemoryRegions[0] and "SelectBankASmall" to those of MemoryRegions[1], reached
 * through the shared data object's Ref. The driver queue runs it before each bank A pass and after
 * each bank B pass. It reports no device modification and returns no data.
 */
using System;
using System.Collections.ObjectModel;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;

namespace AlgoIfnTraveo;

[Serializable]
public class AlgoSetBankA : IRun, IOperation
{
    protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

    private AlgoIfnTraveoData _data;
    private bool _enabled = true;

    public AlgoSetBankA(AlgoIfnTraveoData data)
    {
        this._data = data;
    }

    public void Run()
    {
        // Each region must hold at least three operations, or the indexing here throws before the
        // small-sector region is reached.
        this._data.Ref.MemoryRegions[0].Operations[0].Put("SelectBankALarge");
        this._data.Ref.MemoryRegions[0].Operations[1].Put("SelectBankALarge");
        this._data.Ref.MemoryRegions[0].Operations[2].Put("SelectBankALarge");

        this._data.Ref.MemoryRegions[1].Operations[0].Put("SelectBankASmall");
        this._data.Ref.MemoryRegions[1].Operations[1].Put("SelectBankASmall");
        this._data.Ref.MemoryRegions[1].Operations[2].Put("SelectBankASmall");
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
        get { return this._enabled; }
        set { this._enabled = value; }
    }

    public string Name => "Set Target: Bank A";

    /// <summary>
    /// Reported as not modifying the device, though later program and verify steps act on the bank
    /// selected here.
    /// </summary>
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
