/*
 * Drives a WinForms BalanceControl from two instrument events. Changes to the Cortex
 * CurrentWeightValue update the displayed weight. Changes to the TGA transducer node's
 * BalanceState are translated into the control's own state enum. Both handlers run their update on
 * the control's thread through Invoke when the event arrives on another thread. All wiring happens
 * in the constructor.
 */
using System.Windows.Forms;
using CalroVex.InstrumentMercury.Nodes;
using CalroVex.InstrumentMercuryTga.Nodes.Transducer;
using CalroVex.InstrumentSupport;
using CalroVex.InstrumentMercuryTypesTga.Actions.Commands.Transducer.WeightCal;
using CalroVex.MercuryCommonViewModels.WinFormControlsFromDiscovery;
using CalroVex.PrismUtility;

namespace CalroVex.MercuryTgaViewModels.ViewModels.Calibrations.WeightCal
{
    internal class WeightCalMainViewModel :  ViewModel<IMercuryInstrument>,IWeightCalMainViewModel
    {
        #region Fields
        public BalanceControl BalanceUiControl
        {
            get { return _balanceUiControl; }
            private set
            {
                _balanceUiControl = value; 
                RaisePropertyChanged("BalanceUiControl");
            }
        }

        private readonly TGATransducerNode _transducerNode;
        private BalanceControl _balanceUiControl;

        #endregion Fields


        public WeightCalMainViewModel()
        {
            // Model is already read in the constructor, so it must be available when this view
            // model is built.
            _transducerNode = Model.Transducer as TGATransducerNode;

            BalanceUiControl = new BalanceControl();
            Model.Cortex.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == "CurrentWeightValue")
                {
                    MethodInvoker showWeight = delegate {
                            // While a calibration runs in a mode other than Manual,
                            // AutoEmptyWeight is added to the reading. For example, a reading of
                            // 10.0 with AutoEmptyWeight 2.5 shows 12.5. In Manual mode or when
                            // Idle, the raw reading is shown.
                            if ((_transducerNode.WeightCal.CurrentCalMode != WeightCalibrationModes.Manual) && (_transducerNode.CurrentCalibrationState != WeightCalibrationStates.Idle)) { 
                                BalanceUiControl.Weight = Model.Cortex.CurrentWeightValue + _transducerNode.WeightCal.AutoWeightParameters.AutoEmptyWeight;
                            }
                            else {
                                BalanceUiControl.Weight = Model.Cortex.CurrentWeightValue;
                            }
                          };
                    // Invoke runs the delegate synchronously on the control's thread, so the event
                    // thread waits until the weight is set.
                    if (BalanceUiControl.InvokeRequired)
                        BalanceUiControl.Invoke(showWeight);
                    else
                        showWeight();
                }
            };

            _transducerNode.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == "BalanceState")
                {
                    // The state is computed on the event thread and captured by the delegate, so
                    // only the assignment is marshalled.
                    BalanceControl.BalanceStates uiControlState;
                    // Auto maps to Balanced, Manual to Unbalanced and AutoZeroing to Zeroing.
                    // Uncalibrated and any other value map to Uncalibrated.
                    switch (_transducerNode.BalanceState)
                    {
                        case BalanceStates.Auto:
                            uiControlState = BalanceControl.BalanceStates.Balanced;
                            break;
                        case BalanceStates.Manual:
                            uiControlState = BalanceControl.BalanceStates.Unbalanced;
                            break;
                        case BalanceStates.AutoZeroing:
                            uiControlState = BalanceControl.BalanceStates.Zeroing;
                            break;
                        case BalanceStates.Uncalibrated:
                            uiControlState = BalanceControl.BalanceStates.Uncalibrated;
                            break;
                        default:
                            uiControlState = BalanceControl.BalanceStates.Uncalibrated;
                            break;
                    }


                    if (BalanceUiControl.InvokeRequired)
                        BalanceUiControl.Invoke(new MethodInvoker(delegate { BalanceUiControl.BalanceState = uiControlState; }));
                    else
                        BalanceUiControl.BalanceState = uiControlState;
                }
            };

        }
    }
}
