/*
 * Static predicates and small matcher classes that the Display checkout control passes as
 * delegates to LINQ queries, filtering sales payments by method code, list items by enabled state,
 * rights by sales order, payments by voucher code and countries by ISO alpha-2 code. Each matcher
 * keeps its comparison value in public fields, which the caller must set before handing the match
 * method to Where, FirstOrDefault or a similar operator. The region scope classes rename
 * subdivisions from a list of region entries. They pick the first entry whose Value equals the
 * subdivision's IsoCode from its fourth character onward and copy that entry's Text into the
 * subdivision's Name. The matchers hold no state beyond the fields the caller assigns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using DotNetNuke;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Common.Lists;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Roles;
using DotNetNuke.Web.UI.WebControls;
using DotNetNuke.Web.UI.WebControls.Extensions;
using DotNetNuke.Framework.JavaScriptLibraries;

using Fenrotor.Business.Fenrotor.SolmeTec;
using Fenrotor.Dnn.SolmeTec;
using Fenrotor.ComponentModel.Dnn;
using Fenrotor.Data.Linq;
using Fenrotor.Globalization;
using Fenrotor.Globalization.Validation;
using Fenrotor.Security.Cryptography;
using Fenrotor.Web.UI.DynamicControls;
using Fenrotor.Web.UI.WebControls;

namespace Fenrotor.Dnn.SolmeTec.Portals._default.Display.Checkout.Standard20
{
    public partial class Display : StorefrontPortalModuleBase
    {
        /// <summary>
        /// Selects payments whose PaymentMethod code is exactly 10; IsOtherPaymentMethod below is
        /// true for every payment that neither this nor IsPaymentMethod16 accepts.
        /// </summary>
        private static bool IsPaymentMethod10(Fenrotor.Business.Fenrotor.SolmeTec.SalesPayment c) 
        {
            return c.PaymentMethod == 10; 
        }
        
        /// <summary>
        /// Keeps only enabled list items, so disabled choices drop out of a count or selection; the
        /// two methods that follow have the same body and can be used interchangeably.
        /// </summary>
        private static bool IsItemEnabled(System.Web.UI.WebControls.ListItem c) 
        {
            return c.Enabled; 
        }
        
        private static bool IsItemEnabled2(System.Web.UI.WebControls.ListItem c) 
        {
            return c.Enabled; 
        }
        
        private static bool IsItemEnabled3(System.Web.UI.WebControls.ListItem c) 
        {
            return c.Enabled; 
        }
        
        /// <summary>
        /// True for any method code other than 10 and 16, so for each payment exactly one of
        /// IsPaymentMethod10, IsPaymentMethod16 and this predicate holds. For example, codes 10, 16
        /// and 3 fall to the first, second and third predicate in that order.
        /// </summary>
        private static bool IsOtherPaymentMethod(Fenrotor.Business.Fenrotor.SolmeTec.SalesPayment c) 
        {
            return c.PaymentMethod != 10 && !(c.PaymentMethod == 16); 
        }
        
        /// <summary>
        /// Selects payments with method code 16, the second code that IsOtherPaymentMethod
        /// excludes.
        /// </summary>
        private static bool IsPaymentMethod16(Fenrotor.Business.Fenrotor.SolmeTec.SalesPayment c) 
        {
            return c.PaymentMethod == 16; 
        }
        
        /// <summary>
        /// Has the same body as IsPaymentMethod10, so either method yields the same filter result.
        /// </summary>
        private static bool IsPaymentMethod10Again(Fenrotor.Business.Fenrotor.SolmeTec.SalesPayment c) 
        {
            return c.PaymentMethod == 10; 
        }
        
        private static bool IsPaymentMethod16Again(Fenrotor.Business.Fenrotor.SolmeTec.SalesPayment c) 
        {
            return c.PaymentMethod == 16; 
        }
        /// <summary>
        /// Holds a region list shared by every call to LocalizeSubdivisionName, so one lookup table
        /// can rename a whole sequence of subdivisions, for example as a ForEach callback.
        /// </summary>
        private sealed class RegionScope1
        {
            /// <summary>
            /// Must be set before LocalizeSubdivisionName runs; if it is null, LINQ's Where throws
            /// ArgumentNullException.
            /// </summary>
            public IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo> regionList;
            public Display owner;
            public RegionScope1()
            {
                
            }
            /// <summary>
            /// Renames s in place from the first region entry whose Value matches the subdivision
            /// part of s.IsoCode; when no entry matches, the existing Name stays unchanged.
            /// </summary>
            public void LocalizeSubdivisionName(Fenrotor.Globalization.Subdivision s)
            {
                DotNetNuke.Common.Lists.ListEntryInfo c;
                Display.RegionScope1.RegionMatch e = new Display.RegionScope1.RegionMatch();
                e.scope = this;
                e.s = s;
                // Where is lazy, and FirstOrDefault stops at the first match, so when entries are
                // duplicated the earlier one in regionList wins; with no match the result is null.
                c = ((IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo>)(((IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo>)(regionList)).Where<DotNetNuke.Common.Lists.ListEntryInfo>(new Func<DotNetNuke.Common.Lists.ListEntryInfo, bool>(e.IsMatch)))).FirstOrDefault<DotNetNuke.Common.Lists.ListEntryInfo>();
                // The null check leaves Name as it was for subdivisions missing from the region
                // list, instead of clearing it.
                if ((c != null))
                {
                    e.s.Name = c.Text;
                }
                
            }
            
            /// <summary>
            /// Carries the subdivision being looked up so its IsMatch can serve as the Where
            /// predicate.
            /// </summary>
            internal sealed class RegionMatch
            {
                public Display.RegionScope1 scope;
                public Fenrotor.Globalization.Subdivision s;
                public RegionMatch()
                {
                    
                }
                public bool IsMatch(DotNetNuke.Common.Lists.ListEntryInfo c)
                {
                    // Skips the first three characters of the IsoCode. For a code shaped like
                    // "US-CA", Substring(3) gives "CA", which is then compared ordinally with the
                    // entry's Value. An IsoCode shorter than three characters throws
                    // ArgumentOutOfRangeException, and a null IsoCode throws
                    // NullReferenceException.
                    return c.Value == s.IsoCode.Substring(3);
                }
                
            }
            
        }
        
        /// <summary>
        /// Works the same way as RegionScope1: it assigns Name from the region entry whose Value
        /// equals IsoCode.Substring(3).
        /// </summary>
        private sealed class RegionScope2
        {
            public IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo> regionList;
            public Display owner;
            public RegionScope2()
            {
                
            }
            public void LocalizeSubdivisionName(Fenrotor.Globalization.Subdivision s)
            {
                DotNetNuke.Common.Lists.ListEntryInfo c;
                Display.RegionScope2.RegionMatch e = new Display.RegionScope2.RegionMatch();
                e.scope = this;
                e.s = s;
                c = ((IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo>)(((IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo>)(regionList)).Where<DotNetNuke.Common.Lists.ListEntryInfo>(new Func<DotNetNuke.Common.Lists.ListEntryInfo, bool>(e.IsMatch)))).FirstOrDefault<DotNetNuke.Common.Lists.ListEntryInfo>();
                if ((c != null))
                {
                    e.s.Name = c.Text;
                }
                
            }
            
            internal sealed class RegionMatch
            {
                public Display.RegionScope2 scope;
                public Fenrotor.Globalization.Subdivision s;
                public RegionMatch()
                {
                    
                }
                public bool IsMatch(DotNetNuke.Common.Lists.ListEntryInfo c)
                {
                    return c.Value == s.IsoCode.Substring(3);
                }
                
            }
            
        }
        
        /// <summary>
        /// Also repeats the RegionScope1 lookup: it takes the first matching entry, and a missing
        /// entry leaves Name unchanged.
        /// </summary>
        private sealed class RegionScope3
        {
            public IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo> regionList;
            public Display owner;
            public RegionScope3()
            {
                
            }
            public void LocalizeSubdivisionName(Fenrotor.Globalization.Subdivision s)
            {
                DotNetNuke.Common.Lists.ListEntryInfo c;
                Display.RegionScope3.RegionMatch e = new Display.RegionScope3.RegionMatch();
                e.scope = this;
                e.s = s;
                c = ((IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo>)(((IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo>)(regionList)).Where<DotNetNuke.Common.Lists.ListEntryInfo>(new Func<DotNetNuke.Common.Lists.ListEntryInfo, bool>(e.IsMatch)))).FirstOrDefault<DotNetNuke.Common.Lists.ListEntryInfo>();
                if ((c != null))
                {
                    e.s.Name = c.Text;
                }
                
            }
            
            internal sealed class RegionMatch
            {
                public Display.RegionScope3 scope;
                public Fenrotor.Globalization.Subdivision s;
                public RegionMatch()
                {
                    
                }
                public bool IsMatch(DotNetNuke.Common.Lists.ListEntryInfo c)
                {
                    return c.Value == s.IsoCode.Substring(3);
                }
                
            }
            
        }
        
        /// <summary>
        /// Offers two renaming methods over the same regionList, each with its own matcher class.
        /// Both matchers use the same comparison, so either method gives the same Name for a given
        /// subdivision.
        /// </summary>
        private sealed class RegionScope4
        {
            public IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo> regionList;
            public RegionScope4()
            {
                
            }
            public void LocalizeSubdivisionName(Fenrotor.Globalization.Subdivision s)
            {
                DotNetNuke.Common.Lists.ListEntryInfo c;
                Display.RegionScope4.RegionMatch e = new Display.RegionScope4.RegionMatch();
                e.scope = this;
                e.s = s;
                c = ((IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo>)(((IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo>)(regionList)).Where<DotNetNuke.Common.Lists.ListEntryInfo>(new Func<DotNetNuke.Common.Lists.ListEntryInfo, bool>(e.IsMatch)))).FirstOrDefault<DotNetNuke.Common.Lists.ListEntryInfo>();
                if ((c != null))
                {
                    e.s.Name = c.Text;
                }
                
            }
            
            /// <summary>
            /// Runs the same lookup as LocalizeSubdivisionName through OtherRegionMatch, so the
            /// result depends only on regionList and s.IsoCode.
            /// </summary>
            public void LocalizeOtherSubdivisionName(Fenrotor.Globalization.Subdivision s)
            {
                DotNetNuke.Common.Lists.ListEntryInfo c;
                Display.RegionScope4.OtherRegionMatch e = new Display.RegionScope4.OtherRegionMatch();
                e.scope = this;
                e.s = s;
                c = ((IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo>)(((IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo>)(regionList)).Where<DotNetNuke.Common.Lists.ListEntryInfo>(new Func<DotNetNuke.Common.Lists.ListEntryInfo, bool>(e.IsMatch)))).FirstOrDefault<DotNetNuke.Common.Lists.ListEntryInfo>();
                if ((c != null))
                {
                    e.s.Name = c.Text;
                }
                
            }
            
            internal sealed class RegionMatch
            {
                public Display.RegionScope4 scope;
                public Fenrotor.Globalization.Subdivision s;
                public RegionMatch()
                {
                    
                }
                public bool IsMatch(DotNetNuke.Common.Lists.ListEntryInfo c)
                {
                    return c.Value == s.IsoCode.Substring(3);
                }
                
            }
            
            /// <summary>
            /// Has the same comparison as RegionMatch: entry Value against IsoCode from its fourth
            /// character onward.
            /// </summary>
            internal sealed class OtherRegionMatch
            {
                public Display.RegionScope4 scope;
                public Fenrotor.Globalization.Subdivision s;
                public OtherRegionMatch()
                {
                    
                }
                public bool IsMatch(DotNetNuke.Common.Lists.ListEntryInfo c)
                {
                    return c.Value == s.IsoCode.Substring(3);
                }
                
            }
            
        }
        
        /// <summary>
        /// Finds rights that belong to the sales order stored in so, which must be assigned before
        /// IsForOrder is called.
        /// </summary>
        private sealed class OrderRightMatch
        {
            public Fenrotor.Business.Fenrotor.SolmeTec.SalesOrder so;
            public OrderRightMatch()
            {
                
            }
            public bool IsForOrder(Fenrotor.Business.Fenrotor.SolmeTec.Right r)
            {
                // The null test runs first so that rights with no SalesOrderDetail are rejected
                // and never dereferenced; the && short-circuits before SalesOrderID is read.
                return r.SalesOrderDetail != null && r.SalesOrderDetail.SalesOrderID == so.SalesOrderID;
            }
            
        }
        
        /// <summary>
        /// Uses the RegionScope1 renaming logic with only the region list as state.
        /// </summary>
        private sealed class RegionScope5
        {
            public IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo> regionList;
            public RegionScope5()
            {
                
            }
            public void LocalizeSubdivisionName(Fenrotor.Globalization.Subdivision s)
            {
                DotNetNuke.Common.Lists.ListEntryInfo c;
                Display.RegionScope5.RegionMatch e = new Display.RegionScope5.RegionMatch();
                e.scope = this;
                e.s = s;
                c = ((IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo>)(((IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo>)(regionList)).Where<DotNetNuke.Common.Lists.ListEntryInfo>(new Func<DotNetNuke.Common.Lists.ListEntryInfo, bool>(e.IsMatch)))).FirstOrDefault<DotNetNuke.Common.Lists.ListEntryInfo>();
                if ((c != null))
                {
                    e.s.Name = c.Text;
                }
                
            }
            
            internal sealed class RegionMatch
            {
                public Display.RegionScope5 scope;
                public Fenrotor.Globalization.Subdivision s;
                public RegionMatch()
                {
                    
                }
                public bool IsMatch(DotNetNuke.Common.Lists.ListEntryInfo c)
                {
                    return c.Value == s.IsoCode.Substring(3);
                }
                
            }
            
        }
        
        /// <summary>
        /// Uses the same lookup again: it takes the first entry whose Value matches
        /// IsoCode.Substring(3), or leaves Name alone when none matches.
        /// </summary>
        private sealed class RegionScope6
        {
            public IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo> regionList;
            public RegionScope6()
            {
                
            }
            public void LocalizeSubdivisionName(Fenrotor.Globalization.Subdivision s)
            {
                DotNetNuke.Common.Lists.ListEntryInfo c;
                Display.RegionScope6.RegionMatch e = new Display.RegionScope6.RegionMatch();
                e.scope = this;
                e.s = s;
                c = ((IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo>)(((IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo>)(regionList)).Where<DotNetNuke.Common.Lists.ListEntryInfo>(new Func<DotNetNuke.Common.Lists.ListEntryInfo, bool>(e.IsMatch)))).FirstOrDefault<DotNetNuke.Common.Lists.ListEntryInfo>();
                if ((c != null))
                {
                    e.s.Name = c.Text;
                }
                
            }
            
            internal sealed class RegionMatch
            {
                public Display.RegionScope6 scope;
                public Fenrotor.Globalization.Subdivision s;
                public RegionMatch()
                {
                    
                }
                public bool IsMatch(DotNetNuke.Common.Lists.ListEntryInfo c)
                {
                    return c.Value == s.IsoCode.Substring(3);
                }
                
            }
            
        }
        
        /// <summary>
        /// Matches payments against a voucher code that is already encrypted, so the caller must
        /// encrypt the entered code the same way before setting the field.
        /// </summary>
        private sealed class VoucherCodeMatch
        {
            public string encryptedVoucherCode;
            public VoucherCodeMatch()
            {
                
            }
            public bool IsMatch(Fenrotor.Business.Fenrotor.SolmeTec.SalesPayment p)
            {
                // String == is an ordinal, case-sensitive comparison, and two null values compare
                // equal, so a null field matches payments that have no voucher code.
                return p.VoucherCode == encryptedVoucherCode;
            }
            
        }
        
        /// <summary>
        /// Combines both renaming variants over a single regionList, like RegionScope4, and is also
        /// referenced by DefaultCountryMatch.
        /// </summary>
        private sealed class RegionScope7
        {
            public IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo> regionList;
            public Display owner;
            public RegionScope7()
            {
                
            }
            public void LocalizeSubdivisionName(Fenrotor.Globalization.Subdivision s)
            {
                DotNetNuke.Common.Lists.ListEntryInfo c;
                Display.RegionScope7.RegionMatch e = new Display.RegionScope7.RegionMatch();
                e.scope = this;
                e.s = s;
                c = ((IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo>)(((IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo>)(regionList)).Where<DotNetNuke.Common.Lists.ListEntryInfo>(new Func<DotNetNuke.Common.Lists.ListEntryInfo, bool>(e.IsMatch)))).FirstOrDefault<DotNetNuke.Common.Lists.ListEntryInfo>();
                if ((c != null))
                {
                    e.s.Name = c.Text;
                }
                
            }
            
            /// <summary>
            /// Has the same outcome as LocalizeSubdivisionName for the same subdivision, because
            /// both matchers compare identically.
            /// </summary>
            public void LocalizeOtherSubdivisionName(Fenrotor.Globalization.Subdivision s)
            {
                DotNetNuke.Common.Lists.ListEntryInfo c;
                Display.RegionScope7.OtherRegionMatch e = new Display.RegionScope7.OtherRegionMatch();
                e.scope = this;
                e.s = s;
                c = ((IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo>)(((IEnumerable<DotNetNuke.Common.Lists.ListEntryInfo>)(regionList)).Where<DotNetNuke.Common.Lists.ListEntryInfo>(new Func<DotNetNuke.Common.Lists.ListEntryInfo, bool>(e.IsMatch)))).FirstOrDefault<DotNetNuke.Common.Lists.ListEntryInfo>();
                if ((c != null))
                {
                    e.s.Name = c.Text;
                }
                
            }
            
            internal sealed class RegionMatch
            {
                public Display.RegionScope7 scope;
                public Fenrotor.Globalization.Subdivision s;
                public RegionMatch()
                {
                    
                }
                public bool IsMatch(DotNetNuke.Common.Lists.ListEntryInfo c)
                {
                    return c.Value == s.IsoCode.Substring(3);
                }
                
            }
            
            internal sealed class OtherRegionMatch
            {
                public Display.RegionScope7 scope;
                public Fenrotor.Globalization.Subdivision s;
                public OtherRegionMatch()
                {
                    
                }
                public bool IsMatch(DotNetNuke.Common.Lists.ListEntryInfo c)
                {
                    return c.Value == s.IsoCode.Substring(3);
                }
                
            }
            
        }
        
        /// <summary>
        /// Locates the configured default country in a country sequence; defaultCountry must be
        /// set, or IsDefaultCountry throws NullReferenceException.
        /// </summary>
        private sealed class DefaultCountryMatch
        {
            public Display.RegionScope7 scope;
            public Fenrotor.Globalization.Country defaultCountry;
            public DefaultCountryMatch()
            {
                
            }
            public bool IsDefaultCountry(Fenrotor.Globalization.Country c)
            {
                // Compares only the two-letter ISO codes, so two distinct Country objects with the
                // same code, for example both "DE", are treated as the same country.
                return c.IsoAlpha2Code == defaultCountry.IsoAlpha2Code;
            }
            
        }
        
        /// <summary>
        /// Connects a clicked voucher link button to the payment it stands for; btn and owner must
        /// both be set before IsMatch runs.
        /// </summary>
        private sealed class VoucherButtonMatch
        {
            public System.Web.UI.WebControls.LinkButton btn;
            public Display owner;
            public VoucherButtonMatch()
            {
                
            }
            public bool IsMatch(Fenrotor.Business.Fenrotor.SolmeTec.SalesPayment p)
            {
                // Payments store their voucher codes encrypted, so the plain code in the button's
                // CommandArgument is encrypted with the configured key before the comparison. A
                // match therefore requires Encrypt to produce the same text for the same input and
                // key, and the encryption is repeated for each payment tested.
                return p.VoucherCode == Fenrotor.Security.Cryptography.StringCrypt.Encrypt(btn.CommandArgument, owner.Configuration.DecryptedSecurityEncryptionKey);
            }
            
        }
        
    }
}
