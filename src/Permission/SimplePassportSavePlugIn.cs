/*
 * Encrypts each saved entity's FAppSecret value in place as the save transaction begins, before
 * the base handler runs. Only a value exactly 32 characters long is base64-decoded, AES-encrypted
 * and written back as base64; values of any other length are saved unchanged.
 */
using System;
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.EnumConst;
using Kingdee.BOS.VerificationHelper;
using Kingdee.BOS.Security;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.ServicePlugIn.Permission
{
	public class SimplePassportSavePlugIn: AbstractOperationServicePlugIn
	{
		public override void BeginOperationTransaction(BeginOperationTransactionArgs e)
        {
			AESEncryptor encryptor = new AESEncryptor("SimplePassport");
			string appSecretKey = "FAppSecret";
			foreach(DynamicObject data in e.DataEntitys)
            {
				string appSecret = data[appSecretKey].ToString();
				if (appSecret.Length==32)
                {
					// Convert.FromBase64String throws FormatException when the value is not valid
					// base64.
					string encryptString = encryptor.Encrypt(Convert.FromBase64String(appSecret)).ToBase64();
					data[appSecretKey] = encryptString;
                }
            }
			base.BeginOperationTransaction(e);
		}
	}
}
