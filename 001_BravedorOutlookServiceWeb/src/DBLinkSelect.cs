/*
 * Wraps service company and group objects so that list controls, which show each item through
 * ToString, display its name while the full object stays reachable through the public field.
 */
using System.Windows.Forms;
using Microsoft.Win32;
using Bravedor.Outlook.Service.Shared;
using Bravedor.Outlook.Service.Interfaces;

using Microsoft.Web.Services2;
using System.Security.Cryptography.X509Certificates;


public class CompanyLiteWeb
{
    public Bravedor.Outlook.Service.Web.OutlookHistoryService.OutlookCompany Company;
    private CompanyLiteWeb() 
    {
    }
    public CompanyLiteWeb(Bravedor.Outlook.Service.Web.OutlookHistoryService.OutlookCompany c)
    {
        Company = c;
    }
    public override string ToString()
    {
        // Company must be set, since its Name is read directly.
        return Company.Name;
    }
}
public class GroupLiteWeb
{
    public Bravedor.Outlook.Service.Web.OutlookHistoryService.OutlookGroup Group;
    private GroupLiteWeb() { }
    public GroupLiteWeb(Bravedor.Outlook.Service.Web.OutlookHistoryService.OutlookGroup g)
    {
        Group = g;
    }
    public override string ToString()
    {
        return Group.Name;
    }
}
