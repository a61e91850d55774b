/*
 * Plain data classes for a reservation and the table group it refers to; they hold values only and
 * carry no validation or behavior.
 */
using System;

namespace dortarel.Model.Reservation
{
    public class Reservation
    {
        public int Id { get; set; }
        public string ReservationName { get; set; }
        public string ReservationPhone { get; set; }
        public string ReservationName2 { get; set; }
        public string ReservationPhone2 { get; set; }
        public int ReservationPersonNumber { get; set; }
        public int ReservationMan { get; set; }
        public int ReservationWoman { get; set; }
        public int ReservationChild { get; set; }
        public DateTime ReservationDate { get; set; }
        public DateTime ReservationStartTime { get; set; }
        public DateTime ReservationEndTime { get; set; }
        /// <summary>
        /// Holds a whole TableGroup object rather than just its Id, so the group's name travels
        /// with the reservation.
        /// </summary>
        public TableGroup ReservationTableGroup { get; set; }
        public string ReservationTable { get; set; }
        public string ReservationNote { get; set; }
        public string ReservationSTandET { get; set; }
        public string ReservationResult { get; set; }
        public int  ReservationConfirm { get; set; }
        }

    public class TableGroup
    {
        public int Id { get; set; }
        public string GroupName { get; set; }
    }
}
