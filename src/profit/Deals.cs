/*
 * Holds the data of deal exchanges for COM callers: requests and responses that name a client and
 * deal types, the deals themselves, product groups and CalculationParams. Constructors give every
 * collection property a new CollectionCtrl and every nested part a fresh object, so a newly built
 * object has no null part. The types nest: both responses carry an AuthResponse, IssueDealRequest
 * carries an IssuedDeal and IssueDealResponse a Deal. Values are strings except ClientIDType and
 * Percent, which are int, and nothing here parses or checks them.
 */
using System;
using System.Runtime.InteropServices;

namespace profit
{
    /// <summary>
    /// ClassInterfaceType.None means COM generates no class interface, so COM clients reach each
    /// class below only through the interfaces it implements.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class InfoDealsResponse : IInfoDealsResponse
    {
        public AuthResponse AuthResp { get; set; }
        public CollectionCtrl Deals { get; set; }
        public CollectionCtrl DealTypes { get; set; }

        public InfoDealsResponse()
        {
            AuthResp = new AuthResponse();
            Deals = new CollectionCtrl();
            DealTypes = new CollectionCtrl();
        }
    }

    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class AuthDealsRequest : IAuthDealsRequest
    {
        public string ClientID { get; set; }
        public int ClientIDType { get; set; }
        public CollectionCtrl Deals { get; set; }

        public AuthDealsRequest()
        {
            Deals = new CollectionCtrl();
        }
    }

    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class Deal : IDeal
    {
        public string ID { get; set; }
        public string TypeId { get; set; }
    }

    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class DirectRequest : IDirectRequest
    {
        public string ClientID { get; set; }
        public int ClientIDType { get; set; }
        public string Amount { get; set; }
        public string PromoID { get; set; }
    }

    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class IssueDealRequest : IIssueDealRequest
    {
        public string ClientID { get; set; }
        public int ClientIDType { get; set; }
        /// <summary>
        /// An IssuedDeal with TypeId, StartDate and EndDate, unlike the Deal with an ID that
        /// IssueDealResponse holds.
        /// </summary>
        public IssuedDeal Deal { get; set; }

        public IssueDealRequest()
        {
            Deal = new IssuedDeal();
        }
    }

    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class IssueDealResponse : IIssueDealResponse
    {
        public AuthResponse AuthResp { get; set; }
        public Deal Deal { get; set; }

        public IssueDealResponse()
        {
            AuthResp = new AuthResponse();
            Deal = new Deal();
        }
    }

    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class IssuedDeal : IIssuedDeal
    {
        public string TypeId { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
    }

    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class ProductGroup : IProductGroup
    {
        public CollectionCtrl Products { get; set; }
        public CollectionCtrl Templates { get; set; }
        public CollectionCtrl Classifiers { get; set; }

        public ProductGroup()
        {
            Products = new CollectionCtrl();
            Templates = new CollectionCtrl();
            Classifiers = new CollectionCtrl();
        }
    }

    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class CalculationParams : ICalculationParams
    {
        public string Fix { get; set; }
        public int Percent { get; set; }
        public string MinResult { get; set; }
        public string MaxResult { get; set; }
    }
}
