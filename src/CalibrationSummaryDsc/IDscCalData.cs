/*
 * Defines the contracts for DSC calibration summary data. IDscCalData carries lid, cooler and
 * heat-flow settings plus a read-only multi-sample flag, and each derived contract adds the inputs
 * of one calibration. Through the shared base list, every contract also requires change
 * notification, fast serialization, cloning, deep copy and disposal. The K-cell and temperature
 * contracts both key their analysis lists by DefaultStandardsEnum.
 */
using System; 
using System.Collections.Generic; 

namespace CalroVex.InstrumentTriosMercuryDSC.CalibrationSummaryDsc
{
    /// <summary>
    /// Internal, so only this assembly sees it; it adds a settable heat Cp standard to the shared
    /// DSC data.
    /// </summary>
    internal interface ICpCalData : IDscCalData, CalroVex.MercuryCommonCalibrationService.ICalibrationSummaryBase, System.ComponentModel.INotifyPropertyChanged, CalroVex.CommonComponents.General.FastSerialization.IVeryFastSerializable, ICloneable, CalroVex.CommonComponents.General.IDeepCopyableFrom, IDisposable
    {
        CalroVex.InstrumentSupport.MercuryHeatCpStandard SelectedStandard { get; set; }
    }

    public interface IDscCalData : CalroVex.MercuryCommonCalibrationService.ICalibrationSummaryBase, System.ComponentModel.INotifyPropertyChanged, CalroVex.CommonComponents.General.FastSerialization.IVeryFastSerializable, ICloneable, CalroVex.CommonComponents.General.IDeepCopyableFrom, IDisposable
    {
        CalroVex.InstrumentSupport.MercuryLidTypeEnum LidType { get; set; }
        CalroVex.InstrumentSupport.MercuryCoolerTypeEnum CoolerType { get; set; }
        CalroVex.InstrumentSupport.MercuryHeatFlowType SelectedHeatFlowType { get; set; }
        bool IsMultiSample { get; }
    }

    public interface IKcellCalData : IDscCalData, CalroVex.MercuryCommonCalibrationService.ICalibrationSummaryBase, System.ComponentModel.INotifyPropertyChanged, CalroVex.CommonComponents.General.FastSerialization.IVeryFastSerializable, ICloneable, CalroVex.CommonComponents.General.IDeepCopyableFrom, IDisposable
    {
        Dictionary<CalroVex.InstrumentSupport.DefaultStandardsEnum, List<CalroVex.Mercury.General.CalibrationSummary.TempCalKCellAnalysis>> KCellInputAnalysis { get; set; }
        /// <summary>
        /// Takes no arguments here, whereas the temperature contract's method of the same name
        /// takes a heat-flow type.
        /// </summary>
        List<CalroVex.Mercury.General.CalibrationSummary.TempCalKCellAnalysis> FillResponseWithAverageApplied();
        CalroVex.InstrumentSupport.MercuryTemperatureKCellStandard SelectedStandard { get; set; }
        Boolean KcellAppliedChecked { get; set; }
    }

    public interface ITempCalData : IDscCalData, CalroVex.MercuryCommonCalibrationService.ICalibrationSummaryBase, System.ComponentModel.INotifyPropertyChanged, CalroVex.CommonComponents.General.FastSerialization.IVeryFastSerializable, ICloneable, CalroVex.CommonComponents.General.IDeepCopyableFrom, IDisposable
    {
        Dictionary<CalroVex.InstrumentSupport.DefaultStandardsEnum, List<CalroVex.Mercury.General.CalibrationSummary.TempCalKCellAnalysis>> TemperatureKCellInputAnalysis { get; set; }
        List<CalroVex.Mercury.General.CalibrationSummary.TempCalKCellAnalysis> FillResponseWithAverageApplied(CalroVex.InstrumentSupport.MercuryHeatFlowType heatFlow);
    }
}
