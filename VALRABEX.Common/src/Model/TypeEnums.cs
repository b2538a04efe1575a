/*
 * Defines enums for reminder and scheduler choices, CRM field types and filter query nodes, plus a
 * COM interop declaration of IPictureDisp.
 */
using System;
using System.Windows.Forms;
using log4net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace VALRABEX.Common.Model
{
    /// <summary>
    /// Members take implicit values from 0 upward in declared order, so inserting or reordering
    /// members changes what any stored number means.
    /// </summary>
    public enum ReminderSettings
    {
        RSNever, RSReminder, RS1Minute, RS5Minutes, RS10Minutes, RS15Minutes, RS30Minutes, RS1Hour, repDisable
    }

    public enum ShedulerSettings
    {
        SSManually, SS10Minutes, SS30Minutes, SS1Hour
    }

    public enum CrmFieldTypeEnum
    {
        CFTString, CFTInt, CFTFloat, CFTBool, CFTEnum, CFTDateTime,
        CFTDate, CFTTime, CFTLink, CFTUserId
    }

    public enum FilterQueryNodeType { Equals, NotEquals, In, NotIn, Starts, Ends, Contains,
        GT, LT, GTE, LTE, IsNull, IsNotNull, OR, AND, SET, Field, String, Number, Date, Null
    };
}

namespace stdole
{
    /// <summary>
    /// Matched by its GUID as an embedded type; it exposes only Handle, the default member.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeIdentifier]
    [DefaultMember("Handle")]
    [Guid("7BF80981-BF32-101A-8BBB-00AA00300CAB")]
    public interface IPictureDisp
    {
        [DispId(0)]
        int Handle
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0)]
            get;
        }
    }
}
