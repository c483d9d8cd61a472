/*
 * Returns the hardware address of the first network interface that reports one, as uppercase hex
 * pairs joined by dashes; for example bytes 0A and 1B give 0A-1B.
 */
using System.Net.NetworkInformation;

public static class GetMacAddress
{
    public static string GetMacAddreessFunc()
    {
        NetworkInterface[] netWorks = NetworkInterface.GetAllNetworkInterfaces();
        string macAdd = "";
        foreach (NetworkInterface nw in netWorks)
        {
            byte[] macByte = nw.GetPhysicalAddress().GetAddressBytes();
            string strMac = null;
            for (int i = 0; i < macByte.Length; i++)
            {
              strMac += macByte[i].ToString("X2");
            if (i != macByte.Length - 1)
                {
           
            strMac += "-";
                }
            }
            macAdd = strMac;
            // Interfaces with no address bytes leave strMac null, so the loop moves on.
            if (macAdd != null) break;
        }
        return macAdd;
    }
}
