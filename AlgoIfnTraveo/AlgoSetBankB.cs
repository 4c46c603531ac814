/*
 * Selects bank B on the two main flash regions. Run sends "SelectBankBLarge" to operations 0 to 2
 * of MemoryRegions[0] and "SelectBankBSmall" to those of MemoryRegions[1] through the shared data
 * object's Ref. The driver queue runs it only before repeating program or verify on regions 0 and
 * 1, and bank A is selected again afterwards.
 */
using System;
using System.Collections.ObjectModel;
using DataIO.Logger;
using DataIO.Viper.DriverInterface.Driver;

namespace AlgoIfnTraveo;

[Serializable]
public class AlgoSetBankB : IRun, IOperation
{
    protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

    private AlgoIfnTraveoData _data;
    private bool _enabled = true;

    public AlgoSetBankB(AlgoIfnTraveoData data)
    {
        this._data = data;
    }

    public void Run()
    {
        // Indexes 0 to 2 must exist in each region's operations, or this throws and leaves the
        // large region only partly switched.
        this._data.Ref.MemoryRegions[0].Operations[0].Put("SelectBankBLarge");
        this._data.Ref.MemoryRegions[0].Operations[1].Put("SelectBankBLarge");
        this._data.Ref.MemoryRegions[0].Operations[2].Put("SelectBankBLarge");

        this._data.Ref.MemoryRegions[1].Operations[0].Put("SelectBankBSmall");
        this._data.Ref.MemoryRegions[1].Operations[1].Put("SelectBankBSmall");
        this._data.Ref.MemoryRegions[1].Operations[2].Put("SelectBankBSmall");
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

    public string Name => "Set Target: Bank B";

    /// <summary>
    /// Reported as not modifying the device, though it redirects the following program and verify
    /// steps.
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
