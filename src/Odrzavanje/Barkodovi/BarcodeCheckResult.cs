/*
 * Holds the outcome of one barcode check as a bindable object: the barcode text, its ID, an
 * ERRTYPE category and an optional corrected value. Every property setter stores its value and
 * raises PropertyChanged, so bound views refresh when a result is edited. The constructor writes
 * the fields directly, so no change notifications fire while the object is being built; only later
 * property sets notify.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SupervisorDashboards.Odrzavanje.Barkodovi
{
    public class BarcodeCheckResult : INotifyPropertyChanged
    {
        /// <summary>
        /// The category is stored exactly as the caller passes it; nothing in this class derives it
        /// or checks it against the barcode.
        /// </summary>
        public enum ERRTYPE
        {
            ISNULL,
            CHECK,
            PARSE,
            LENGTH
        }

        private string _correctedBarcode;

        private string _barcode;
        private int _barcodeId;

        private ERRTYPE _errorType;
        /// <summary>
        /// correctedBarcode defaults to null, so a result built without it has no corrected value
        /// until CorrectedBarcode is set.
        /// </summary>
        public BarcodeCheckResult(string barcode, int barcodeId, ERRTYPE errorType, string correctedBarcode = null)
        {
            _correctedBarcode = correctedBarcode;
            _barcode = barcode;
            _barcodeId = barcodeId;
            _errorType = errorType;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName would fill propertyName from the calling member, but every setter here
        /// passes nameof explicitly.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName]
            string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Barcode
        {
            get => _barcode;
            set
            {
                _barcode = value;
                RaisePropertyChanged(nameof(Barcode));
            }
        }

        public int BarcodeID
        {
            get => _barcodeId;
            set
            {
                _barcodeId = value;
                RaisePropertyChanged(nameof(BarcodeID));
            }
        }

        public string CorrectedBarcode
        {
            get => _correctedBarcode;
            set
            {
                _correctedBarcode = value;
                RaisePropertyChanged(nameof(CorrectedBarcode));
            }
        }

        public ERRTYPE ErrorType
        {
            get => _errorType;
            set
            {
                _errorType = value;
                RaisePropertyChanged(nameof(ErrorType));
            }
        }

    }
}
