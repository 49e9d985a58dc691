using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using de.solrevik.rz.campus.sharepointutils;
using de.solrevik.rz.campus.sharepointutils.UsersAndGroups;
using de.solrevik.rz.campus.sharepointutils.EMail;
using System.Net.Mail;
using de.solrevik.rz.campus.sputils.ItemEventReceiverHelper;


namespace de.solrevik.rz.campus.sharepointutils.GMEventRecevier {
    /// <summary>
    /// List Event Receiver
    /// </summary>
   
    [Guid("e2165574-d023-4093-8225-d83419c6c75b")]
    [CLSCompliant(false)]
    public class GMEventReceiverListEventReceiver : SPListEventReceiver {

    }
}
