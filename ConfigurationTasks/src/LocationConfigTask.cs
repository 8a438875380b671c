/*
 * Validates location parameters and writes the default telephony location into the configuration
 * data store, doing nothing when the IpPbxSrv service is not installed. ValidateParameter checks
 * the country code, area code, call prefixes, up to ten public line access prefixes and the time
 * zone. DoWork connects through a LibManager and looks up the default location. It then either
 * edits that entry or builds a new one, and copies the parameters into it. It saves through the
 * same LocationEnum and, if that enum then holds exactly one location, marks it as default.
 */
using ConfigurationTasks.Properties;
using IpPbxConfigurationEngine;
using IpPbxConfigUtility;
using SWConfigDataClientLib;
using SWConfigDataClientLib.Proxies.Locations;
using SWConfigDataSharedLib.Exceptions;
using System;
using System.Diagnostics;
using System.Globalization;

namespace ConfigurationTasks
{
    [ConfigurationTask()]
    public class LocationConfigTask : IpPbxBaseConfigurationTask
    {
        public override bool ValidateParameter()
        {
            this.LogMessage(TraceEventType.Information, "start...");
            // Returning true here skips every check below, base validation included, so a machine
            // without the service never fails validation.
            if (!IpPbxServices.IsInstalled("IpPbxSrv")) return true;
            bool isValid = true;
            // The &= chain runs every check even after one fails, so each bad parameter gets its
            // own log entry instead of stopping at the first.
            isValid &= base.ValidateParameter();
            isValid &= this.IsParameterNumeric("LocationCountryCode", 0, 999, false);
            isValid &= this.IsParameterNumeric("LocationAreaCode", false);
            isValid &= this.IsParameterNumeric("LocationInternationalCallPrefix", false);
            isValid &= this.IsParameterNumeric("LocationLongDistanceCallPrefix", false);
            for (int index = 1; index < 11; ++index)
            {
                string paramName = string.Format(CultureInfo.InvariantCulture, "LocationPublicLineAccessPrefix{0}", index);
                if (this.IsParameterPresent(paramName, true))
                    isValid &= this.IsParameterNumeric(paramName);
            }
            isValid &= this.IsParameterNumeric("LocationPublicLineAccessPrefix1", false);
            isValid &= this.IsParameterPresent("LocationTimeZone", false);
            if (isValid)
            {
                // The cast is reached only when all checks passed, including the presence check
                // for LocationTimeZone.
                string id = (string)this.Parameters["LocationTimeZone"];
                try
                {
                    // The result is discarded: this lookup only logs an unknown id at Information
                    // level and does not change isValid.
                    TimeZoneInfo.FindSystemTimeZoneById(id);
                }
                catch (TimeZoneNotFoundException ex)
                {
                    this.LogException(TraceEventType.Information, ex, "Time zone '{0}' not found. Will use time zone of current user", id);
                }
            }
            this.LogMessage(TraceEventType.Information, "done, result={0}", isValid);
            return isValid;
        }

        protected override void DoWork()
        {
            this.LogMessage(TraceEventType.Information, "starting");
            if (!IpPbxServices.IsInstalled("IpPbxSrv"))
            {
                this.LogMessage(TraceEventType.Information, "{0} is not installed, skip this task.", "IpPbxSrv");
            }
            else
            {
                LibManager libManager;
                try
                {
                    // A connection failure is logged and ends DoWork without an exception, so
                    // later tasks are not stopped by it.
                    libManager = UtilityMethods.GetDefaultLibManager((string)this.Parameters["IpPbxServerName"], "", "");
                }
                catch (SBaseException ex)
                {
                    this.LogException(TraceEventType.Error, ex, "Connection to ConfigDataStore failed");
                    return;
                }
                // Used as a 0/1 flag: 1 means an existing default entry is positioned in
                // locationEnum and will be edited, 0 means a new entry is built and added.
                int defaultLocationFound = 0;
                LocationEnum locationEnum = null;
                try
                {
                    locationEnum = libManager.GetLocationEnum();
                    this.LogMessage(TraceEventType.Verbose, "Get default location from CDS");
                    // The filter limits the enum to the default location, and MoveNext positions
                    // it on the first match so that GetCurrentObject can read it.
                    locationEnum.ExecuteFilterDefaultLocation();
                    // If the lookup throws, defaultLocationFound stays 0 and the task goes on to create
                    // a new location.
                    defaultLocationFound = locationEnum.MoveNext() ? 1 : 0;
                }
                catch (SConfigDataException ex)
                {
                    this.LogException(TraceEventType.Information, ex, "Default location could not be determined");
                }
                catch (SConfigException ex)
                {
                    this.LogException(TraceEventType.Information, ex, "Default location could not be determined");
                }
                LocationEntry locationEntry;
                if (defaultLocationFound == 0)
                {
                    this.LogMessage(TraceEventType.Information, "Default location not found. A new one will be created");
                    locationEntry = new LocationEntry();
                    // The resource name is kept unless a non-empty LocationName parameter
                    // overrides it below.
                    locationEntry.Name = Resources.DefaultLocationName;
                }
                else
                {
                    this.LogMessage(TraceEventType.Information, "Default location found");
                    // avoid overwriting default location in container

                    if (
                         IsContainerInstallation
                        )   
                    {
                        // Returning here leaves the stored location as it is and also skips the
                        // single-location default step at the end.
                        this.LogMessage(TraceEventType.Information, "Default location will NOT be updated because we are running inside a container");
                        return; 
                    }
                    else
                    {
                        this.LogMessage(TraceEventType.Information, "Default location properties will be updated");
                        // locationEnum can still be null here only if GetLocationEnum itself
                        // threw, but then defaultLocationFound would be 0, so this branch is a guard.
                        if (locationEnum == null)
                        {
                            throw new IpPbxConfigTaskException("Location enum not present");
                        }

                        // The entry is edited in place and saved by the Update call further down;
                        // it is not added to PrimaryCollection again.
                        locationEntry = locationEnum.GetCurrentObject();
                    }
                }
                if (this.IsParameterPresent("LocationName"))
                {
                    string locationName = (string)this.Parameters["LocationName"];
                    // An empty LocationName keeps the current name, either the stored one or the
                    // resource default.
                    if (!string.IsNullOrEmpty(locationName))
                        locationEntry.Name = locationName;
                }
                locationEntry.AreaCode = (string)this.Parameters["LocationAreaCode"];
                locationEntry.CountryCode = (string)this.Parameters["LocationCountryCode"];
                locationEntry.InternationalCallPrefix = (string)this.Parameters["LocationInternationalCallPrefix"];
                locationEntry.LongDistCallPrefix = (string)this.Parameters["LocationLongDistanceCallPrefix"];
                // Existing prefixes are cleared first, so afterwards the collection holds only the
                // prefixes given as parameters, in index order; with prefixes 1 and 3 present it
                // gets two entries, 1 then 3.
                locationEntry.PublicAccessPrefixEntryCollection.RemoveAll();
                for (int index = 1; index < 11; ++index)
                {
                    string paramName = string.Format(CultureInfo.InvariantCulture, "LocationPublicLineAccessPrefix{0}", index);
                    if (this.IsParameterPresent(paramName, true))
                    {
                        PublicAccessPrefixEntry accessPrefixEntry = new PublicAccessPrefixEntry();
                        accessPrefixEntry.Prefix = (string)this.Parameters[paramName];
                        locationEntry.PublicAccessPrefixEntryCollection.Add(accessPrefixEntry);
                    }
                }
                // The default prefix always comes from prefix 1, whichever other prefixes are
                // present.
                locationEntry.DefaultPublicAccessPrefix = (string)this.Parameters["LocationPublicLineAccessPrefix1"];
                if (this.IsParameterPresent("LocationTimeZone"))
                {
                    string locationTimeZone = (string)this.Parameters["LocationTimeZone"];
                    if (string.IsNullOrEmpty(locationTimeZone))
                    {
                        // An empty time zone falls back to the id of the local system time zone.
                        locationTimeZone = TimeZoneInfo.Local.Id;
                        this.LogMessage(TraceEventType.Information, "No timezone for default location defined, using current user's time zone '{0}'", locationTimeZone);
                    }
                    // Unlike validation, an unknown id is fatal here: it is logged as an error and
                    // rethrown, so SystemTimeZoneID is only assigned an id that
                    // FindSystemTimeZoneById resolved.
                    try
                    {
                        this.LogMessage(TraceEventType.Information, "Default location timezone: {0}",
                                        TimeZoneInfo.FindSystemTimeZoneById(locationTimeZone).DisplayName);
                    }
                    catch (TimeZoneNotFoundException ex)
                    {
                        this.LogException(TraceEventType.Error, ex, "Time zone '{0}' not found. Cannot continue", locationTimeZone);
                        throw;
                    }
                    locationEntry.SystemTimeZoneID = locationTimeZone;
                }
                try
                {
                    // Only a newly built entry is added; Update then writes either the new entry
                    // or the edited existing one.
                    if (defaultLocationFound == 0)
                        locationEnum.PrimaryCollection.Add(locationEntry);
                    // When defaultLocationFound is 0 after a failed lookup, locationEnum may be null,
                    // and this throws a NullReferenceException that the SBaseException handler does
                    // not catch.
                    locationEnum.Update();
                }
                catch (SBaseException ex)
                {
                    this.LogException(TraceEventType.Error, ex, "Could not write default location parameter");
                    // The outcome depends on the flag: a failed edit of an existing location is
                    // logged and ends the task without error, while a failed first creation is
                    // rethrown.
                    if (defaultLocationFound != 0)
                    {
                        this.LogMessage(TraceEventType.Error, "Modifying default location failed. Proceed with setup because error is not fatal during update.");
                        return;
                    }
                    else
                    {
                        this.LogMessage(TraceEventType.Error, "Modifying default location failed. Do no proceed with setup because error is fatal during first setup.");
                        throw;
                    }
                }
                // The entry is marked as default only when the enum holds exactly one location;
                // with more than one, no location is marked here.
                if (locationEnum.Count() == 1)
                {
                    locationEnum.PrimaryCollection[0].SetAsDefaultLocation();
                    this.LogMessage(TraceEventType.Information, "Default location set: {0} ({1})", locationEnum.PrimaryCollection[0].Name, locationEnum.PrimaryCollection[0].LocationID);
                }
                this.LogMessage(TraceEventType.Information, "finished");
            }
        }
    }

}
