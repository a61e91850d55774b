/*
 * Event argument carrying one deliverer name, which CollectingModel passes as its @par3 filter.
 */
using System;

namespace lordetra.Model.PhoneOrder {
    public class DelivererQueryArgs : EventArgs { 
        public DelivererQueryArgs(string deliverer)
        {
            this.deliverer_ = deliverer;
        }

        public string deliverer_;
    }
}
