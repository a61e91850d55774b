/*
 * Stores and looks up customer details keyed by phone number. A single instance comes from
 * getInstance. find queries one number, attachCustomerInformation copies a found row onto a
 * PhoneOrderModel, and addUpdate saves details under the number with its spaces removed.
 * convertToUniformal gives numbers a comparable form, and includeSpec appends or replaces a
 * two-character suffix in parentheses.
 */
using System;
using System.Data;

using lordetra.Data;
using System.Collections.Generic;

namespace lordetra.Model.PhoneOrder
{
    public class PhoneDictonary
    {
        /// <summary>
        /// Both marks are translated through i18n and wrapped in parentheses before being stripped
        /// from numbers.
        /// </summary>
        private static string HOME_ADDRESS_MARK = " ev ";
        private static string WORK_ADDRESS_MARK = " iş ";

        /// <summary>
        /// Created lazily on the first getInstance call, with no lock around the creation.
        /// </summary>
        static PhoneDictonary instance_;
        private DataSet dataset_;

        public static PhoneDictonary getInstance()
        {
            if (instance_ == null)
            {
                instance_ = new PhoneDictonary();
            }
            return instance_;
        }



        public DataSet getDataSet()
        {

            // Reloads from the data service on every call and replaces the previous set.
            dataset_ = DataService.get().getPhoneDictionary();

            return dataset_;
        }

        public DataRow find(String phoneNumber)
        {
            // Only the empty string returns early; null still goes on to the query.
            if (phoneNumber == "")
                return null;

            DataTable table = DataService.get().getPhoneDictionarySingleItem(phoneNumber);

            if (table.Rows.Count > 0)
            {
                return table.Rows[0];
            }

            return null;
        }

        private bool isMatch(string phoneNumber, string searchString, Boolean stripTo7Char)
        {
            if (String.Equals( convertToUniformal(phoneNumber , stripTo7Char), convertToUniformal(searchString, stripTo7Char) ))
                return true;
            else
                return false;
        }

        /// <summary>
        /// When stripTo7Char is false, the result is the input with spaces removed and marks kept.
        /// When it is true, the copy without marks is used. If that copy is longer than 7
        /// characters and the part before its last 7, minus its final two characters, ends in 5,
        /// the whole copy is returned. So 05321234567 (prefix 0532, trimmed to 05) stays whole,
        /// while 02121234567 reduces to 1234567. Exactly 7 characters returns the mark-free copy;
        /// fewer returns the space-free input.
        /// </summary>
        private static string convertToUniformal(string phoneNumber , bool stripTo7Char)
        {
            var phoneNumberWithoutExtension = phoneNumber.Replace("(" + i18n.i18n.t(HOME_ADDRESS_MARK) + ")", string.Empty);
            phoneNumberWithoutExtension = phoneNumberWithoutExtension.Replace("(" + i18n.i18n.t(WORK_ADDRESS_MARK) + ")", string.Empty).Trim();

            phoneNumber = phoneNumber.Replace(" ", "");

            if (stripTo7Char)
            {
                if (phoneNumberWithoutExtension.Length > 7)
                {
                    var countryCode = phoneNumberWithoutExtension.Substring(0, phoneNumberWithoutExtension.Length - 7);
                    if (countryCode.Length >= 3)
                    {
                        var isMobilePrefix = countryCode.Remove(countryCode.Length - 2).EndsWith("5");
                        if (isMobilePrefix)
                        {
                            return phoneNumberWithoutExtension;
                        }
                    }

                    phoneNumber = phoneNumberWithoutExtension.Substring(phoneNumberWithoutExtension.Length - 7, 7);
                }
                else if (phoneNumberWithoutExtension.Length == 7)
                {
                    return phoneNumberWithoutExtension;
                }
            }
            return phoneNumber;
        }

        public void addFromPhoneOrderModel(PhoneOrderModel target)
        {
            addUpdate(target.PhoneNumber, target.Address, target.CustomerName, target.OrderOwnerName, target.PaymentNote, target.PaymentDetail, target.Directions, target.CustomerNote);
        }

        public void addUpdate(String phone , String address, String customerName, String orderOwnerName, String paymentNote, String paymentDetail, String directions, String customerNote)
        {
            if (string.IsNullOrEmpty(phone))
                return;

            // The stored key keeps any home or work mark, because stripTo7Char is false here.
            DataService.get().saveOrUpdateCustomerOnPhoneDictionary(convertToUniformal(phone, false) , address, customerName, orderOwnerName, paymentNote, paymentDetail, directions, customerNote);
        }

        /// <summary>
        /// Leaves the model untouched when no row matches. PaymentNote and CustomerNote come from
        /// the LastPaymentNote and LastCustomerNote columns.
        /// </summary>
        internal void attachCustomerInformation(PhoneOrderModel model, String phoneNumber)
        {
            var row = find(phoneNumber);

            if (row != null)
            {
                model.Address = row["Address"].ToString();
                model.CustomerName = row["CustomerName"].ToString();
                model.OrderOwnerName = row["OrderOwnerName"].ToString();
                model.PaymentNote = row["LastPaymentNote"].ToString();
                model.CustomerNote = row["LastCustomerNote"].ToString();
                model.PhoneNumber = row["PhoneNumber"].ToString();
                model.Directions = DataService.getString( row["Directions"] );
            }
        }

        /// <summary>
        /// The stored PhoneNumber of the found row is used to delete every row with exactly that
        /// value in a freshly loaded full set, which is then saved.
        /// </summary>
        public void remove(String phone)
        {
            var row = find(phone);
            if (row == null)
                return;
            var storedPhone = row["PhoneNumber"].ToString();
            row.Delete();
            var dataset = getDataSet();
            foreach (DataRow r in dataset.Tables[0].Select())
            {
                if (r["PhoneNumber"].ToString() == storedPhone)
                    r.Delete();
            }
            DataService.get().savePhoneDictionary(dataset);
        }

        /// <summary>
        /// spec must be null or exactly 2 characters. A trailing ')' is treated as an existing
        /// 4-character (xx) suffix and cut off. So 2121234(AB) with spec CD gives 2121234(CD), and
        /// with a null spec gives 2121234.
        /// </summary>
        public static string includeSpec(string phone, string spec)
        {
            if (spec != null && spec.Length != 2) 
            {
                throw new SefException("Spec geçersiz 4 hane olmali");
            }

            if (phone.EndsWith(")"))
            {
                phone = phone.Substring(0, phone.Length - 4);
            }

            return spec == null ? phone : phone + "(" + spec + ")";

        }
    }
}
