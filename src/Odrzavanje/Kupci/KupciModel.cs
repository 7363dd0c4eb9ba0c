/*
 * Bindable copy of an MSWData.Kupci entity for views, where each setter stores its value and
 * raises PropertyChanged. The explicit conversion copies the scalar fields and flattens naziv and
 * opis from the DeklaracijeTipovi navigation into nazivDeklaracije and opisDeklaracije. Any
 * failure while reading that navigation is wrapped in an Exception that keeps the original as its
 * inner exception. isDataDirty is a plain flag: nothing in this class sets it when the other
 * properties change.
 */
using SupervisorDashboards.Annotations;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace SupervisorDashboards.Odrzavanje.Kupci
{
    public class KupciModel : INotifyPropertyChanged
    {


        private int _kupacId;
        private string _brojKupca;
        private string _imeKupca;
        private short? _kodJid;
        private short? _deklTipId;
        private bool _lockUpdates;
        private string _nazivDeklaracije;
        private string _opisDeklaracije;

        private bool _isDataDirty;

        public bool isDataDirty
        {
            get => _isDataDirty;
            set
            {
                _isDataDirty = value;
                RaisePropertyChanged(nameof(isDataDirty));
            }
        }

        public int kupacID
        {
            get => _kupacId;
            set
            {
                _kupacId = value;
                RaisePropertyChanged(nameof(kupacID));
            }
        }

        public string brojKupca
        {
            get => _brojKupca;
            set
            {
                _brojKupca = value;
                RaisePropertyChanged(nameof(brojKupca));
            }
        }
        public string imeKupca
        {
            get => _imeKupca; set
            {
                _imeKupca = value;
                RaisePropertyChanged(nameof(imeKupca));
            }
        }

        public short? kodJID
        {
            get => _kodJid;
            set
            {
                _kodJid = value;
                RaisePropertyChanged(nameof(kodJID));
            }
        }
        public short? deklTipID
        {
            get => _deklTipId;
            set
            {
                _deklTipId = value;
                RaisePropertyChanged(nameof(deklTipID));
            }
        }
        public bool lockUpdates
        {
            get => _lockUpdates;
            set
            {
                _lockUpdates = value;
                RaisePropertyChanged(nameof(lockUpdates));
            }
        }
        public string nazivDeklaracije
        {
            get => _nazivDeklaracije;
            set
            {
                _nazivDeklaracije = value;
                RaisePropertyChanged(nameof(nazivDeklaracije));
            }
        }
        public string opisDeklaracije
        {
            get => _opisDeklaracije;
            set
            {
                _opisDeklaracije = value;
                RaisePropertyChanged(nameof(opisDeklaracije));
            }
        }


        /// <summary>
        /// Returns null for null input, so a cast can be applied to a possibly missing entity
        /// without a separate check. The initializer goes through the setters, but no
        /// PropertyChanged handler can be attached yet, so those notifications reach no one.
        /// </summary>
        public static explicit operator KupciModel(MSWData.Kupci from)
        {
            if (from == null)
            {
                return null;
            }

            KupciModel to =  new KupciModel
            {
                brojKupca = from.brojKupca,
                deklTipID = from.deklTipID,
                imeKupca = from.imeKupca,
                kodJID = from.kodJID,
                kupacID = from.kupacID,
                lockUpdates = from.lockUpdates
            };

            try
            {
                    // With ?., a missing DeklaracijeTipovi gives null for both names; the try only
                    // catches exceptions thrown while the navigation property itself is read.
                    to.nazivDeklaracije = from.DeklaracijeTipovi?.naziv;
                    to.opisDeklaracije = from.DeklaracijeTipovi?.opis;
            }
            catch (Exception e)
            {
                throw new Exception("Could not load data from the DeklaracijeTipovi navigation property.",e);
            }


            return to;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The attribute only informs code analysis and changes nothing at runtime; propertyName
        /// defaults to the calling member's name through CallerMemberName.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void RaisePropertyChanged([CallerMemberName]
            string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
