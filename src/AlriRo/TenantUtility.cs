/*
 * Tracks a selected tenant whose id is stored under the "current tenant" key in PersistentLayer,
 * and copies tenant records fetched from ANAPI into the local Tenant table. Branch-link data sets
 * that id and inserts the fetched tenant with Notify on. UpdateCurrentTenant refreshes the same
 * row, UnsubscribeTenant clears Notify, and NotifyList reads back the tenants still flagged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AlriRo.TelmeZa;
using AlriRo.TelmeZa.Tables;
using AlriRo.API;
using AlriRo.AppInfo;
using AlriRo.PeristentLayer;

namespace AlriRo
{
    public class TenantUtility
    {
        const string TAG = "TenantUtility";
        /// <summary>
        /// Held around the table writes that follow an awaited fetch in UpdateCurrentTenant and
        /// InsertTenant.
        /// </summary>
        readonly object _lock = new object();

        public TenantUtility()
        {

        }

        public AlriRo.TelmeZa.Tables.Tenant CurrentTenant
        {
            get
            {
                

                // Checked first because GetInt would otherwise give its default of 0. With no key,
                // or no local row for the stored id, the property returns null.
                if (!PersistentLayer.Instance.HasKey("current tenant"))
                    return null;

                int currentID = PersistentLayer.Instance.GetInt("current tenant", 0);
                var unitOfWork = new TelmeZaUnitOfWork();
                var uTenant = unitOfWork.Tenant.Get(a => a.Id == currentID);
                if (uTenant == null)
                    return null;

                return uTenant;
                
            }
        }

        public async Task UpdateCurrentTenant()
        {
            var tenant = CurrentTenant;
            if (tenant == null)
                return;
            
            Tenant updatedT = null;
            try
            {
                // A failed fetch is only logged, so updatedT stays null and the local row is left
                // unchanged.
                updatedT = await ANAPI.FetchTenantAsync(AppC.core.CurrentAppInfo.AppId, tenant.Id);
            }
            catch (Exception e)
            {
                TraceLog.Unexpected(TAG, e, "UpdateCurrentTenant");
            }
            lock (_lock)
            {
                if (updatedT != null)
                {
                    // The refreshed row keeps the local Notify value instead of the one the fetch
                    // returned.
                    updatedT.Notify = tenant.Notify;
                    var uow = new TelmeZaUnitOfWork();
                    uow.Tenant.InsertOrReplace(updatedT);
                }
            }
            
        }


        public async Task<int> AddTenantFromBranchLink(Dictionary<string, object> data)
        {
            int id = -1;
            if (data.TryGetValue("Id", out var tenantID))
            {
                var tn = tenantID?.ToString();
                // A non-numeric Id returns -1 and nothing is stored or fetched. For example, an Id
                // of "42" stores 42, inserts tenant 42 with Notify true and returns 42.
                if (!int.TryParse(tn, out var tid))
                {
                    return -1;
                }

                id = tid;
                PersistentLayer.Instance.Edit().PutInt("current tenant", id).Commit();
            }

            await InsertTenant(id);
            return id;


        }

        async Task InsertTenant(int id)
        {

            if (id == 0) return;

            var tenant = await ANAPI.FetchTenantAsync(AppC.core.CurrentAppInfo.AppId, id);
            if(tenant == null)
                return;

            lock (_lock)
            {
                tenant.Notify = true;
                var uow = new TelmeZaUnitOfWork();
                uow.Tenant.InsertOrReplace(tenant);
            }

        }

        public void UnsubscribeTenant(int tenantId)
        {
            var uow = new TelmeZaUnitOfWork();
            // Each matching row gets Notify false, and the row stays in the table.
            foreach (var tenant in uow.Tenant.Find(a => a.Id == tenantId).ToList())
            {
                tenant.Notify = false;
                uow.Tenant.InsertOrReplace(tenant);
            }
        }

        public IEnumerable<string> NotifyList()
        {
            var list = new List<string>();
            var uow = new TelmeZaUnitOfWork();
            var tenant = uow.Tenant.Find(t => t.Notify == true);
            foreach (var t in tenant)
            {
                // For example, tenant 7 yields "tenant_7".
                list.Add("tenant_" + t.Id.ToString());
            }
            return list;
        } 
    }

}
