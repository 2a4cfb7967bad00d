/*
 * Lets the user edit their organisation's name, contact, address and company type, starting from
 * the values in a CurrentUser. Save checks the fields, posts them to the UpdateOrgInfo API and, on
 * a zero result code, records success and keeps the posted values. Those values are copied back
 * into the CurrentUser only when the window closes, so callers see the change after the dialog
 * ends, and IsOK tells them whether a save succeeded.
 */
using FilePrintApp.Aop;
using FilePrintApp.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Elnonex.AutoPrint.Veltevik.Core;
using Elnonex.AutoPrint.Veltevik.Core.VO;

namespace FilePrintApp
{
    /// <summary>
    /// UserFrm.xaml 的交互逻辑
    /// </summary>
    public partial class UserFrm : Window
    {
        private CurrentUser mUser;
        private bool mIsOK;
        private OrgInfoDTO mSaved;
        public UserFrm()
        {
            InitializeComponent();
            // The three company types with IDs 1 to 3; the first stays selected unless the user
            // constructor finds a match.
            List<CompanyType> companys = new List<CompanyType>();
            companys.Add(new CompanyType { ID = 1, Name = "店铺" });
            companys.Add(new CompanyType { ID = 2, Name = "个人" });
            companys.Add(new CompanyType { ID = 3, Name = "企业" });
            this.cmbType.ItemsSource = companys;
            this.cmbType.SelectedIndex = 0;
        }

        public UserFrm(CurrentUser user)
            : this()
        {
            // btnSave_Click and OnClosed both read mUser, which only this constructor sets.
            mUser = user;
            // The loop has no break, but the IDs are unique, so at most one item matches; a
            // CompanyType outside 1 to 3 leaves the first entry selected.
            foreach (var item in this.cmbType.Items)
            {
                if ((item as CompanyType).ID == mUser.CompanyType)
                {
                    this.cmbType.SelectedItem = item;
                }
            }
            this.txtName.Text = mUser.OrgInfoName;
            this.txtTName.Text = mUser.TName;
            this.txtAddress.Text = mUser.Address;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string url = "api/T_SystemUserinfo/UpdateOrgInfo";
            OrgInfoDTO model = new OrgInfoDTO()
            {
                OrgID = mUser.OrgInfoId,
                TName = this.txtTName.Text,
                OrgName = this.txtName.Text,
                Address = this.txtAddress.Text,
                CompanyType = (this.cmbType.SelectedItem as CompanyType).ID,
            };
            if (string.IsNullOrEmpty(model.OrgName) || string.IsNullOrEmpty(model.TName) || string.IsNullOrEmpty(model.Address))
            {
                MessageBox.Show("店名、地址、联系人均不能为空！", "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Names of up to 20 characters pass and 21 are rejected; Address has no length limit
            // here.
            if (model.OrgName.Length > 20 || model.TName.Length > 20)
            {
                MessageBox.Show("店名、联系人长度过长，请输入长度不超过10！", "操作提示", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Waits synchronously on the post, so the window does not respond until the server
            // answers.
            string strResult = ClientHelp.TryPostAsync(url, model, "").Result;
            ApiResultBase apiResult = JsonHelper.ToObject<ApiResultBase>(strResult);
            // A reply that parses to null makes this comparison false, so it is reported as a
            // failure with nothing after the colon.
            if (apiResult?.Code == 0)
            {

                MessageBox.Show("个人信息修改成功!", "操作提示", MessageBoxButton.OK);
                // Read in OnClosed to decide whether the saved values are copied back to the user.
                mIsOK = true;
                // Each later successful save replaces these values, so OnClosed copies the most
                // recent one.
                mSaved = model;
                LogTools.Logger.Info(string.Format("用户[{0}]：信息修改成功!", model.OrgName));
            }
            else
            {
                MessageBox.Show("个人信息修改失败："+apiResult?.Message, "操作提示", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        public bool IsOK
        {
            get { return mIsOK; }
            set { mIsOK = value; }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Copies the last saved values into the shared user only after a successful save, so
        /// edits made after saving and not saved again are not copied.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            if (mIsOK)
            {
                mUser.TName = mSaved.TName;
                mUser.OrgInfoName = mSaved.OrgName;
                mUser.Address = mSaved.Address;
                mUser.CompanyType = mSaved.CompanyType;
            }
            base.OnClosed(e);
        }
    }
}
