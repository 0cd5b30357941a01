/*
 * Builds what SNMP calls need: a configured SnmpEngine from operational settings, and a
 * SnmpRequestHandler for a product range, found by reflection. The two BuildSnmpEngine overloads
 * apply the same timeout, retry and credential rules and differ only in how the SNMP version is
 * picked. Handler methods take the engine as a parameter, so engine and handler are built
 * separately and combined at call time.
 */
using System;
using SnmpSharpNet;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Server.Controllers;
using System.Reflection;
using Allanor.WaveManager.Server.Models;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;

    public static class SnmpRequestFactory
    {
        /// <summary>
        /// Build an SnmpEngine
        /// </summary>
        /// <param name="operationalSetting"></param>
        /// <returns>SnmpEngine</returns>
        public static SnmpEngine BuildSnmpEngine(OperationalSetting operationalSetting)
        {
            // A new engine on each call; nothing is cached, so changes to operationalSetting apply
            // to the next build.
            SnmpEngine snmpEngine = new SnmpEngine();

            // Data
            int snmpVersion = (int)operationalSetting.SnmpVersion;
            // The version is the SnmpVersion enum's integer value; the switch only handles 1, 2
            // and 3, so any other value leaves all credentials unset.
            snmpEngine.Version = snmpVersion;
            snmpEngine.Timeout = operationalSetting.SnmpTimeOut_Ms;
            snmpEngine.Retry = operationalSetting.SnmpRetryNumber;
            switch (snmpVersion)
            {
                // Versions 1 and 2 use community strings: Comunity gets the read community, and
                // the read and write communities are also set separately.
                case 1:
                case 2:
                    snmpEngine.Comunity = operationalSetting.SnmpReadCommunity;
                    snmpEngine.Comunity_Read = operationalSetting.SnmpReadCommunity;
                    snmpEngine.Comunity_Write = operationalSetting.SnmpWriteCommunity;
                    break;
                // Version 3 uses the USM name and stores the security level's integer value as
                // AuthPrivMode; the nested switch then copies only the secrets that level needs.
                case 3:
                    snmpEngine.SecurityName = operationalSetting.SnmpUsm;
                    snmpEngine.AuthPrivMode = (int)operationalSetting.SnmpSecurityLevel;
                    switch (operationalSetting.SnmpSecurityLevel)
                    {
                        case ESnmpSecurity.NO_AUTH_NO_PRIV:
                            // security level is already configured
                            break;
                        // Authentication only: the password and algorithm value are copied,
                        // privacy fields stay unset; with AUTH_PRIV both pairs are copied.
                        case ESnmpSecurity.AUTH_NO_PRIV:
                            snmpEngine.Authenticationvalue = operationalSetting.SnmpAuthenticationPassword;
                            snmpEngine.AuthenticationType = (int)operationalSetting.SnmpAuthenticationAlgorithm;
                            break;
                        case ESnmpSecurity.AUTH_PRIV:
                            snmpEngine.Authenticationvalue = operationalSetting.SnmpAuthenticationPassword;
                            snmpEngine.AuthenticationType = 
                            (int)operationalSetting.SnmpAuthenticationAlgorithm;
                            snmpEngine.Privacyvalue = operationalSetting.SnmpPrivacyPassword;
                            snmpEngine.PrivacyType = (int)operationalSetting.SnmpPrivacyAlgorithm;
                            break;
                    }
                    break;
        }
            return snmpEngine;
        }

        /// <summary>
        /// For operationalSetting with IsSnmpAutoVersionEnabled set to false, 
        /// use the Snmp version of operationalSetting, otherwise use Snmp
        /// version of the firmware extension.
        /// It is used by ProductBackgroundSynchronization to try the compatible 
        /// Snmp version the product is subsequently added to the list of product
        /// with Snmp version of firmware extension.
        /// </summary>
        /// <param name="operationalSetting">operational setting</param>
        /// <param name="firmwareExtension">firmware extension of the product
        /// containing snmp version supported by the product.</param>
        /// <returns>An SnmpEngine</returns>
        public static SnmpEngine BuildSnmpEngine(OperationalSetting operationalSetting, string firmwareExtension)
        {
            // Same construction as the first overload except for the version choice; the
            // credential switch repeats it case for case, so both must be edited together.
            SnmpEngine snmpEngine = new SnmpEngine();
            FirmwareExtensionParser firmwareExtensionParser = new FirmwareExtensionParser();
            // Parsing happens before the setting is checked, so it runs whether or not auto
            // versioning is enabled.
            firmwareExtensionParser.SplitInfo(firmwareExtension);
            int snmpVersion;
            // With auto versioning on, the product's highest supported version replaces the
            // configured one: a configured 3 with an extension reporting 2 yields version 2, so
            // the community strings apply and the USM settings are ignored.
            if (operationalSetting.IsSnmpAutoVersionEnabled == true)
            {
                snmpVersion = firmwareExtensionParser.MaxSupprtedSnmpVersion;
            } else
            {
                snmpVersion = (int)operationalSetting.SnmpVersion;
            }
            snmpEngine.Version = snmpVersion;
            snmpEngine.Timeout = operationalSetting.SnmpTimeOut_Ms;
            snmpEngine.Retry = operationalSetting.SnmpRetryNumber;
            switch (snmpVersion)
            {
                case 1:
                case 2:
                    snmpEngine.Comunity = operationalSetting.SnmpReadCommunity;
                    snmpEngine.Comunity_Read = operationalSetting.SnmpReadCommunity;
                    snmpEngine.Comunity_Write = operationalSetting.SnmpWriteCommunity;
                    break;
                case 3:
                    snmpEngine.SecurityName = operationalSetting.SnmpUsm;
                    snmpEngine.AuthPrivMode = (int)operationalSetting.SnmpSecurityLevel;
                    switch (operationalSetting.SnmpSecurityLevel)
                    {
                        case ESnmpSecurity.NO_AUTH_NO_PRIV:
                            // security level is already configured
                            break;
                        case ESnmpSecurity.AUTH_NO_PRIV:
                            snmpEngine.Authenticationvalue = operationalSetting.SnmpAuthenticationPassword;
                            snmpEngine.AuthenticationType = (int)operationalSetting.SnmpAuthenticationAlgorithm;
                            break;
                        case ESnmpSecurity.AUTH_PRIV:
                            snmpEngine.Authenticationvalue = operationalSetting.SnmpAuthenticationPassword;
                            snmpEngine.AuthenticationType =
                            (int)operationalSetting.SnmpAuthenticationAlgorithm;
                            snmpEngine.Privacyvalue = operationalSetting.SnmpPrivacyPassword;
                            snmpEngine.PrivacyType = (int)operationalSetting.SnmpPrivacyAlgorithm;
                            break;
                    }
                    break;
            }
            return snmpEngine;
        }

        public static SnmpRequestHandler CreateSnmpRequestHandler(string productRange)
        {
            // Resolves the handler class by name: the upper-cased range goes into
            // SnmpRequestHandlerFor<RANGE>Products in this namespace, qualified with the executing
            // assembly's name. Range "abc" looks up SnmpRequestHandlerForABCProducts, so a new
            // range needs a class with exactly that name, a public parameterless constructor and
            // this base class.
            SnmpRequestHandler snmpRequestHandler = null;
            try
            {
                string className = "Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp.SnmpRequestHandlerFor" + productRange.ToUpper() + "Products" +
                  ", " + Assembly.GetExecutingAssembly().GetName().Name;
                // Type.GetType returns null when no such type exists; CreateInstance then throws
                // and the catch handles it.
                Type typeSnmp = Type.GetType(className);
                // The as cast gives null without throwing when the type exists but does not derive
                // from SnmpRequestHandler.
                snmpRequestHandler = Activator.CreateInstance(typeSnmp) as SnmpRequestHandler;
            }
            catch (Exception ex)
            {
                // A null range, a missing type or a constructor exception is only written to the
                // console and becomes a null result, so callers must check for null.
                snmpRequestHandler = null;
                Console.WriteLine("Cannot instanciate an SnmpRequestHandler for product having range " + 
                                productRange + ", error :" + ex.Message);
            }
            return snmpRequestHandler;
        }
    }
