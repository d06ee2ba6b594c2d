/*
 * Holds four settable strings describing a user: phone type, user ID, function info and app
 * version. The four-argument constructor takes userID before phoneType, unlike the property order,
 * and logs each construction.
 */
using UnityEngine;

namespace SyneLio
{
    public class VPASUserData
    {
        public string PhoneType { get; set; }//手机型号
        public string UserID { get; set; }//用户ID
        public string FunctionInfo { get; set; }//功能信息
        public string AppVersion { get; set; }//App版本号

        public VPASUserData()
        {

        }

        public VPASUserData(string userID, string phoneType, string functionInfo, string appVersion)
        {
            this.PhoneType = phoneType;
            this.UserID = userID;
            this.FunctionInfo = functionInfo;
            this.AppVersion = appVersion;

            ARDebugBAR.Log("VPASUserData Construct !!!");
        }
    }
}
