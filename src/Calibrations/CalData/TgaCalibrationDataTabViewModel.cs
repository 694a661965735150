/*
 * Keeps one Curie and one DtaRange calibration selected for the calibration-data tab and mirrors
 * them into Model.SelectedCalibrations. UpdateLists splits Model.AllCalibrations by
 * CalibrationType into the two available lists. InitializeSelected picks each selection from the
 * calibration the online Cortex reports as current, or from a fallback when the Cortex has none of
 * that type. UpdateSelectedCalSets picks them from the GUIDs of SelectedCalSet. Every selection
 * change goes through the two setters, which rebuild the model's list, record LastSelectedCalData
 * and re-evaluate DeleteCalData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonViewModels.ViewModel.CalibrationViewModels;
using CalroVex.PrismUtility;

namespace CalroVex.MercuryTgaViewModels.ViewModels.Calibrations.CalData
{
   public class TgaCalibrationDataTabViewModel : BaseCalibrationDataTabViewModel, ITgaCalibrationDataTabViewModel
    {
        #region Local Fields

        private ICalibrationSummaryBase _selectedCurieCalData;

        public ICalibrationSummaryBase SelectedCurieCalData
        {
            get { return _selectedCurieCalData; }
            set
            {
                _selectedCurieCalData = value;
                RaisePropertyChanged("SelectedCurieCalData");
                // Runs after the field is assigned, so the rebuilt Model.SelectedCalibrations
                // already holds the new value.
                UpdateSelectedCalibrations();
                // LastSelectedCalData ends up as whichever of the two selections was assigned most
                // recently, including null.
                LastSelectedCalData = value;
                // Deletion availability is re-evaluated through Dispatcher after each selection
                // change.
                DeleteCalData.ReEvaluateCanExecutCommand(Dispatcher);
            }
        }

        /// <summary>
        /// The setter is the only place that raises the change, so the list is always replaced as a
        /// whole and never edited in place.
        /// </summary>
        private List<ICalibrationSummaryBase> _availableCurieCalData;

        public List<ICalibrationSummaryBase> AvailableCurieCalData
        {
            get { return _availableCurieCalData; }
            set
            {
                _availableCurieCalData = value;
                RaisePropertyChanged("AvailableCurieCalData");
            }
        }

        private ICalibrationSummaryBase _selectedDtaCalibration;

        public ICalibrationSummaryBase SelectedDtaCalibration
        {
            get { return _selectedDtaCalibration; }
            set
            {
                _selectedDtaCalibration = value;
                RaisePropertyChanged("SelectedDtaCalibration");
                UpdateSelectedCalibrations();
                LastSelectedCalData = value;
                DeleteCalData.ReEvaluateCanExecutCommand(Dispatcher);
            }
        }

        private List<ICalibrationSummaryBase> _availableDtaCalibration;

        public List<ICalibrationSummaryBase> AvailableDtaCalibration
        {
            get { return _availableDtaCalibration; }
            set
            {
                _availableDtaCalibration = value; 
                RaisePropertyChanged("AvailableDtaCalibration");
            }
        }
        #endregion Local Fields

        public TgaCalibrationDataTabViewModel() {}

        /// <summary>
        /// Builds a fresh list on every call, DtaRange first and then Curie, skipping nulls. With
        /// only a Curie selection the list has one entry; with neither it is empty rather than
        /// null.
        /// </summary>
        protected override void UpdateSelectedCalibrations()
        {
            List<ICalibrationSummaryBase> calList = new List<ICalibrationSummaryBase>();

            if (SelectedDtaCalibration != null) calList.Add(SelectedDtaCalibration);
            if (SelectedCurieCalData != null) calList.Add(SelectedCurieCalData);
            
            Model.SelectedCalibrations = calList;
        }

        protected override void UpdateLists()
        {
            // With no calibrations loaded, both available lists keep their previous contents.
            if (Model.AllCalibrations == null) return;

            var tmpCalList = new List<ICalibrationSummaryBase>();
            foreach (var calItem in Model.AllCalibrations.Where(item => item.InstrumentResponse.CalibrationType == CalibrationTypes.Curie))
            {
                tmpCalList.Add(calItem);
            }
            AvailableCurieCalData = tmpCalList;
            // The value is unchanged, but raising the change makes a bound selector match the
            // selection against the newly replaced list.
            RaisePropertyChanged("SelectedCurieCalData");

            tmpCalList = new List<ICalibrationSummaryBase>();
            foreach (var calItem in Model.AllCalibrations.Where(item => item.InstrumentResponse.CalibrationType == CalibrationTypes.DtaRange))
            {
                tmpCalList.Add(calItem);
            }
            AvailableDtaCalibration = tmpCalList;
            RaisePropertyChanged("SelectedDtaCalibration");
        }

        /// <summary>
        /// Each type's branch is independent: a Cortex calibration of one type does not affect how
        /// the other type is chosen.
        /// </summary>
        protected override void InitializeSelected()
        {
            var cortex = InstrumentService.Cortex;

            //Early out
            if (!cortex.IsOnline) return;

            #region CURIE
            // The Cortex reports a current Curie calibration: select the AllCalibrations entry
            // with the same GUID. If no entry matches, the existing selection is left unchanged.
            if (cortex.Calibrations.ContainsKey(CalibrationTypes.Curie))
            {
                if (Model.AllCalibrations.Any(x => x.InstrumentResponse.CalibrationType == CalibrationTypes.Curie))
                {
                    var calsOfType = Model.AllCalibrations.Where(x => x.InstrumentResponse.CalibrationType == CalibrationTypes.Curie);
                    if (Model.AllCalibrations.Any(x => x.InstrumentResponse.GUID == cortex.Calibrations[CalibrationTypes.Curie].GUID))
                        SelectedCurieCalData = calsOfType.First(x => x.InstrumentResponse.GUID == cortex.Calibrations[CalibrationTypes.Curie].GUID);
                }
            }
            else
            {
                // No current Curie calibration on the instrument. An empty or unfilled available
                // list clears the selection. Otherwise the selection becomes LastUnsetCal when
                // ValidateLastUnsetCal accepts it for Curie, and the first Curie entry in
                // AllCalibrations when it does not.
                if (AvailableCurieCalData == null || AvailableCurieCalData.Count == 0) 
                    SelectedCurieCalData = null;
                else
                    SelectedCurieCalData = ValidateLastUnsetCal(CalibrationTypes.Curie) ? LastUnsetCal : 
                        Model.AllCalibrations.FirstOrDefault(x => x.InstrumentResponse.CalibrationType == CalibrationTypes.Curie);
            }
            #endregion CURIE
            #region DTA
            if (cortex.Calibrations.ContainsKey(CalibrationTypes.DtaRange))
            {
                if (Model.AllCalibrations.Any(x => x.InstrumentResponse.CalibrationType == CalibrationTypes.DtaRange))
                {
                    var calsOfType = Model.AllCalibrations.Where(x => x.InstrumentResponse.CalibrationType == CalibrationTypes.DtaRange);
                    if (Model.AllCalibrations.Any(x => x.InstrumentResponse.GUID == cortex.Calibrations[CalibrationTypes.DtaRange].GUID))
                        SelectedDtaCalibration = calsOfType.First(x => x.InstrumentResponse.GUID == cortex.Calibrations[CalibrationTypes.DtaRange].GUID);
                }
            }
            else //This cal isn't existing yet, pick something to select
            {
                // Unlike the Curie fallback, this one ignores LastUnsetCal and takes the first
                // DtaRange entry. If AllCalibrations holds no DtaRange entry, the selection stays
                // as it was even though the available list is non-empty.
                if (AvailableDtaCalibration == null || AvailableDtaCalibration.Count == 0) 
                    SelectedDtaCalibration = null; 
                else
                    if (Model.AllCalibrations.Any(x=>x.InstrumentResponse.CalibrationType == CalibrationTypes.DtaRange))
                        SelectedDtaCalibration = Model.AllCalibrations.First(x=>x.InstrumentResponse.CalibrationType == CalibrationTypes.DtaRange);
            }
            #endregion DTA
        }

        /// <summary>
        /// A null calibration set changes nothing. Types missing from the set keep their current
        /// selection.
        /// </summary>
        protected override void UpdateSelectedCalSets()
        {
            if (SelectedCalSet == null) return;

            foreach (KeyValuePair<CalibrationTypes, Guid> cal in SelectedCalSet.Calibrations)
            {
                ICalibrationSummaryBase CalFound = null;
                // The match must agree on both GUID and type. When nothing matches, CalFound stays
                // null and that type's selection is cleared.
                if (Model.AllCalibrations.Any(x => x.InstrumentResponse.GUID == cal.Value && x.InstrumentResponse.CalibrationType == cal.Key))
                {
                    CalFound = Model.AllCalibrations.FirstOrDefault(x => x.InstrumentResponse.GUID == cal.Value && x.InstrumentResponse.CalibrationType == cal.Key);
                }

                // Types other than Curie and DtaRange are ignored. Each assignment goes through a
                // setter, so Model.SelectedCalibrations is rebuilt once per matched pair.
                switch (cal.Key)
                {
                    case CalibrationTypes.Curie:
                         SelectedCurieCalData = CalFound;
                        break;
                    case CalibrationTypes.DtaRange:
                        SelectedDtaCalibration = CalFound;
                        break;
                }
            }
        }
    }
}
