/*
 * Compares an initial and a modified post-action scan configuration and reports, item by item,
 * only what changed. The constructor caches from both configs the DeepCdr section, the three
 * move/delete remediation sections (blocked, sanitized, allowed) and the file-tagging pair, and
 * the getters compare these cached values. Nullable results use null for "unchanged" and otherwise
 * carry the new value, while the tagging results use ChangeStatus. Only
 * GetNameOfStorageWhereToMoveFilesIfChanged does I/O: it resolves a storage id to a name through
 * IStorageProvider.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Annotations;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

// ReSharper disable once CheckNamespace
namespace jalridex.mdcs.api.gateway
{
    internal sealed class PostActionsScanConfigChangeDetector
    {
        /// <summary>
        /// The full configs are kept because the blocking-strategy checks read
        /// MoveDeleteRemediationConfig directly instead of going through the cached sections.
        /// </summary>
        private readonly PostActionsScanConfig _initialScanConfig;
        private readonly PostActionsScanConfig _modifiedScanConfig;
        /// <summary>
        /// Used only by GetStorage to turn a destination storage id into a storage.
        /// </summary>
        private readonly IStorageProvider _storageProvider;

        private readonly DeepCdrConfig _initialDeepCdrConfig;
        private readonly DeepCdrConfig _modifiedDeepCdrConfig;
        private readonly SanitizedFileRemediationConfig _initialSanitizedFileRemediationConfig;
        private readonly SanitizedFileRemediationConfig _modifiedSanitizedFileRemediationConfig;
        private readonly BlockedFileRemediationConfig _initialBlockedFileRemediationConfig;
        private readonly BlockedFileRemediationConfig _modifiedBlockedFileRemediationConfig;
        private readonly AllowedFileRemediationConfig _initialAllowedFileRemediationConfig;
        private readonly AllowedFileRemediationConfig _modifiedAllowedFileRemediationConfig;
        /// <summary>
        /// Initial and modified tagging configs, kept together as one named tuple.
        /// </summary>
        private readonly (FileTaggingConfig initialFileTaggingConfig, FileTaggingConfig modifiedFileTaggingConfig) _fileTaggingConfig;

        /// <summary>
        /// Throws ArgumentNullException for any null argument, then caches the nested sections once
        /// so each comparison below reads them directly.
        /// </summary>
        internal PostActionsScanConfigChangeDetector([NotNull] PostActionsScanConfig initialScanConfig, [NotNull] PostActionsScanConfig modifiedScanConfig, [NotNull] IStorageProvider storageProvider)
        {
            _initialScanConfig = initialScanConfig ?? throw new ArgumentNullException(nameof(initialScanConfig));
            _modifiedScanConfig = modifiedScanConfig ?? throw new ArgumentNullException(nameof(modifiedScanConfig));
            _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));

            _initialDeepCdrConfig = _initialScanConfig.DeepCdrConfig;
            _modifiedDeepCdrConfig = _modifiedScanConfig.DeepCdrConfig;
            
            _initialSanitizedFileRemediationConfig =
                _initialScanConfig.MoveDeleteRemediationConfig.SanitizedFileRemediationConfig;
            _modifiedSanitizedFileRemediationConfig =
                _modifiedScanConfig.MoveDeleteRemediationConfig.SanitizedFileRemediationConfig;
            
            _initialAllowedFileRemediationConfig =
                _initialScanConfig.MoveDeleteRemediationConfig.AllowedFileRemediationConfig;
            _modifiedAllowedFileRemediationConfig =
                _modifiedScanConfig.MoveDeleteRemediationConfig.AllowedFileRemediationConfig;

            _initialBlockedFileRemediationConfig = _initialScanConfig.MoveDeleteRemediationConfig.BlockedFileRemediationConfig;
            _modifiedBlockedFileRemediationConfig =
                _modifiedScanConfig.MoveDeleteRemediationConfig.BlockedFileRemediationConfig;
            
            _fileTaggingConfig = (_initialScanConfig.FileTaggingConfig, _modifiedScanConfig.FileTaggingConfig);
        }

        internal ChangeStatus GetNewValueOfTaggingPostActionStatusIfChanged()
        {
            return GetNewValueOfProperty(e => e.IsTaggingPostActionEnabled);
        }

        /// <summary>
        /// Returns three things for one tag type: the change to its enabled state, its new custom
        /// key name (null when unchanged), and whether its custom values differ.
        /// </summary>
        internal (ChangeStatus fileTagStatus, string fileTagNewKey, ChangeStatus fileTagCustomValues) 
            GetFileTagChanges(FileTagType fileTagType)
        {
            FileTag initialFileTag = _fileTaggingConfig.initialFileTaggingConfig.GetFileTag(fileTagType);
            FileTag modifiedFileTag = _fileTaggingConfig.modifiedFileTaggingConfig.GetFileTag(fileTagType);

            var initialFileTagCustomValues = Enumerable.Empty<FileTagValue>();
            var modifiedFileTagCustomValues = Enumerable.Empty<FileTagValue>();
            // Both sides are sorted by DefaultName, so a reordering on its own is not a change.
            // SequenceEqual then compares the elements with their default equality.
            if (initialFileTag.CustomValues.Any())
            {
                initialFileTagCustomValues = initialFileTag.CustomValues.OrderBy(value => value.DefaultName);
            }
            if(modifiedFileTag.CustomValues.Any())
            {
                modifiedFileTagCustomValues = modifiedFileTag.CustomValues.OrderBy(value => value.DefaultName);
            }
            return (GetStatusOfFileTag(initialFileTag, modifiedFileTag),
                GetKeyOfFileTag(initialFileTag, modifiedFileTag),
                initialFileTagCustomValues.SequenceEqual(modifiedFileTagCustomValues) ? ChangeStatus.NotChanged : ChangeStatus.Added);
        }

        /// <summary>
        /// Null when IsDeepCdrPostActionEnabled is the same in both configs, else the modified
        /// value; e.g. false to true gives true.
        /// </summary>
        internal bool? GetNewValueOfDeepCdrStatusIfChanged()
        {
            bool? isDeepCdrPostActionEnabled;
            if (_initialDeepCdrConfig.IsDeepCdrPostActionEnabled !=
                _modifiedDeepCdrConfig.IsDeepCdrPostActionEnabled)
            {
                isDeepCdrPostActionEnabled = _modifiedDeepCdrConfig.IsDeepCdrPostActionEnabled;
            }
            else
            {
                isDeepCdrPostActionEnabled = default;
            }

            return isDeepCdrPostActionEnabled;
        }

        internal DeepCdrOriginalFileHandlingType? GetNewOptionOfDeepCdrIfChanged()
        {
            if (_initialDeepCdrConfig.DeepCdrOriginalFileHandlingType !=
                _modifiedDeepCdrConfig.DeepCdrOriginalFileHandlingType)
            {
                return _modifiedDeepCdrConfig.DeepCdrOriginalFileHandlingType;
            }

            // For a nullable enum, default is null rather than the enum's zero member, so null
            // means the handling type did not change.
            return default;
        }

        /// <summary>
        /// Dispatches to the remediation section for the given type and returns its new IsEnabled
        /// only if that flag changed. An undefined enum value throws ArgumentOutOfRangeException.
        /// </summary>
        internal bool? GetNewValueOfRemediationIfChanged(MoveRemediationType movePostActionType)
        {
            bool? sanitizedFileRemediationPostActionStatus;
            switch (movePostActionType)
            {
                case MoveRemediationType.Blocked:
                    sanitizedFileRemediationPostActionStatus = GetRemediationConfigIfChanged(_initialBlockedFileRemediationConfig,
                        _modifiedBlockedFileRemediationConfig);
                    break;
                case MoveRemediationType.Sanitized:
                    sanitizedFileRemediationPostActionStatus = GetRemediationConfigIfChanged(_initialSanitizedFileRemediationConfig,
                        _modifiedSanitizedFileRemediationConfig);
                    break;
                case MoveRemediationType.Allowed:
                    sanitizedFileRemediationPostActionStatus = GetRemediationConfigIfChanged(_initialAllowedFileRemediationConfig,
                        _modifiedAllowedFileRemediationConfig);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(movePostActionType), movePostActionType, null);
            }

            return sanitizedFileRemediationPostActionStatus;
        }

        /// <summary>
        /// Uses the same dispatch for the move destination and returns the modified StorageId when
        /// it differs between the configs, else null.
        /// </summary>
        private string GetNewIdOfStorageWhereToMoveFilesIfChanged(MoveRemediationType movePostActionType)
        {
            string destinationStorageId;
            switch (movePostActionType)
            {
                case MoveRemediationType.Blocked:
                    destinationStorageId = GetDestinationStorageIdIfChanged(_initialBlockedFileRemediationConfig.MoveRemediationStorageConfig,
                        _modifiedBlockedFileRemediationConfig.MoveRemediationStorageConfig);
                    break;
                case MoveRemediationType.Sanitized:
                    destinationStorageId = GetDestinationStorageIdIfChanged(_initialSanitizedFileRemediationConfig.MoveRemediationStorageConfig,
                        _modifiedSanitizedFileRemediationConfig.MoveRemediationStorageConfig);
                    break;
                case MoveRemediationType.Allowed:
                    destinationStorageId = GetDestinationStorageIdIfChanged(_initialAllowedFileRemediationConfig.MoveRemediationStorageConfig,
                        _modifiedAllowedFileRemediationConfig.MoveRemediationStorageConfig);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(movePostActionType), movePostActionType, null);
            }

            return destinationStorageId;
        }

        /// <summary>
        /// Takes each of the three section types as a RemediationConfig, so the blocked, sanitized
        /// and allowed sections share one enabled-flag comparison.
        /// </summary>
        private static bool? GetRemediationConfigIfChanged(RemediationConfig initialRemediationConfig, RemediationConfig modifiedRemediationConfig)
        {
            bool? isRemediationEnabled;
            if (initialRemediationConfig.IsEnabled !=
                modifiedRemediationConfig.IsEnabled)
            {
                isRemediationEnabled = modifiedRemediationConfig.IsEnabled;
            }
            else
            {
                isRemediationEnabled = default;
            }

            return isRemediationEnabled;
        }

        /// <summary>
        /// String != is an ordinal comparison, so ids that differ only in letter case count as
        /// changed.
        /// </summary>
        private static string GetDestinationStorageIdIfChanged(
            [NotNull] MoveRemediationStorageConfig initialMoveRemediationStorageConfig,
            [NotNull] MoveRemediationStorageConfig modifiedMoveRemediationStorageConfig)
        {
            return initialMoveRemediationStorageConfig.StorageId != modifiedMoveRemediationStorageConfig.StorageId ? modifiedMoveRemediationStorageConfig.StorageId : null;
        }

        /// <summary>
        /// Returns the destination storage name to report for one remediation type, or null when
        /// there is nothing to report. It first needs a change in either the enabled flag or the
        /// storage id, then applies the rules for that type, and finally looks up the changed id
        /// or, when the id is unchanged, the modified config's id.
        /// </summary>
        internal async Task<string> GetNameOfStorageWhereToMoveFilesIfChanged(MoveRemediationType movePostActionType)
        {
            bool? isFileRemediationEnabled = GetNewValueOfRemediationIfChanged(movePostActionType);
            string idOfStorageWhereToMoveFiles = GetNewIdOfStorageWhereToMoveFilesIfChanged(movePostActionType);
            // Set only in the Blocked branch and stays null for the other types.
            MoveDeleteRemediationHandlingType? blockedFileHandlingType = default;
            // E.g. when the enabled flag and the storage id are both unchanged this returns null
            // with no lookup, even if the blocked handling type changed.
            if (!isFileRemediationEnabled.HasValue && idOfStorageWhereToMoveFiles == null)
            {
                return null;
            }

            string idOfStorageFromWhereToGetName;
            switch (movePostActionType)
            {
                case MoveRemediationType.Blocked:
                    // For blocked files, nothing is reported unless the handling type itself
                    // changed or is Move in the changed config.
                    blockedFileHandlingType = GetNewOptionForBlockedFilesRemediation();
                    if (!blockedFileHandlingType.HasValue &&
                        _modifiedBlockedFileRemediationConfig.BlockedFileHandlingType != MoveDeleteRemediationHandlingType.Move)
                    {
                        return null;
                    }
                    // Fallback id, used when the storage id itself did not change.
                    idOfStorageFromWhereToGetName = _modifiedBlockedFileRemediationConfig.MoveRemediationStorageConfig.StorageId;
                    break;
                case MoveRemediationType.Sanitized:
                    idOfStorageFromWhereToGetName = _modifiedSanitizedFileRemediationConfig.MoveRemediationStorageConfig.StorageId;
                    break;
                case MoveRemediationType.Allowed:
                    idOfStorageFromWhereToGetName = _modifiedAllowedFileRemediationConfig.MoveRemediationStorageConfig.StorageId;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(movePostActionType), movePostActionType, null);
            }

            // For Blocked both branches come down to this: the modified handling type is Move, and
            // remediation is enabled in the modified config, either just switched on or already
            // on. E.g. enabled false to true with Move kept and the same storage passes and looks
            // up the modified config's storage id, while a change of handling type to Delete
            // returns null.
            if (movePostActionType == MoveRemediationType.Blocked)
            {
                switch (IsBlockedFilesRemediationStatusChangedToEnabledAndHandlingTypeIsMove(isFileRemediationEnabled,
                    blockedFileHandlingType))
                {
                    case true:
                        break;
                    default:
                        if(IsBlockedFilesRemediationStatusTrueAndUnchanged(isFileRemediationEnabled) && IsHandlingTypeChangedToMoveOrWasAlreadyMove(blockedFileHandlingType))
                        {
                            break;
                        }

                        return null;
                }
            }
            else
            {
                // Sanitized and Allowed report when remediation was just enabled, or when it
                // stayed enabled and the storage id changed. E.g. enabled true to false returns
                // null even if the storage changed.
                switch (IsFileRemediationStatusChangedToEnabled(isFileRemediationEnabled))
                {
                    case true:
                        break;
                    default:
                        if (!IsFileRemediationEnabledButStorageChanged(movePostActionType, isFileRemediationEnabled, idOfStorageWhereToMoveFiles))
                        {
                            return null;
                        }

                        break;
                }
            }

            // A changed id is looked up directly. Otherwise the modified config's current id is
            // used, so remediation that was just enabled on the same storage still returns that
            // storage's name.
            Storage storage = idOfStorageWhereToMoveFiles == null
                ? await GetStorage(idOfStorageFromWhereToGetName).ConfigureAwait(false)
                : await GetStorage(idOfStorageWhereToMoveFiles).ConfigureAwait(false);
            
            return storage.Name;
        }

        private static bool IsFileRemediationStatusChangedToEnabled(bool? isFileRemediationEnabled)
        {
            return isFileRemediationEnabled == true;
        }

        /// <summary>
        /// True only when the enabled flag did not change, the remediation is on in the modified
        /// config, and the storage id changed. An unknown type counts as disabled instead of
        /// throwing.
        /// </summary>
        private bool IsFileRemediationEnabledButStorageChanged(MoveRemediationType moveRemediationType, bool? isFileRemediationEnabled, string idOfStorageWhereToMoveFiles)
        {
            bool postActionIsEnabled;
            switch (moveRemediationType)
            {
                case MoveRemediationType.Blocked:
                    postActionIsEnabled = _modifiedBlockedFileRemediationConfig.IsEnabled;
                    break;
                case MoveRemediationType.Sanitized:
                    postActionIsEnabled = _modifiedSanitizedFileRemediationConfig.IsEnabled;
                    break;
                case MoveRemediationType.Allowed:
                    postActionIsEnabled = _modifiedAllowedFileRemediationConfig.IsEnabled;
                    break;
                default:
                    postActionIsEnabled = false;
                    break;
            }
            return !isFileRemediationEnabled.HasValue && postActionIsEnabled &&
                   idOfStorageWhereToMoveFiles != null;
        }

        private async Task<Storage> GetStorage(string idOfStorage)
        {
            Storage storage = await _storageProvider.GetById(idOfStorage).ConfigureAwait(false);
            return storage;
        }

        /// <summary>
        /// Collects the blocked-file settings that changed: the handling type, the two
        /// configurable-strategy flags, and whether Strict or Configurable is now in effect. Each
        /// element is null when its setting is unchanged.
        /// </summary>
        internal (MoveDeleteRemediationHandlingType? blockedFileHandlingType,
            bool? treatFilesWithSensitiveDataAsBlocked,
            bool? treatFilesWithVulnerabilitiesAsBlocked,
            bool? strictBlockFilesStrategy,
            bool? configurableBlockFilesStrategy) GetAdditionalBlockedFileRemediationConfig()
        {
            MoveDeleteRemediationHandlingType? blockedFileHandlingType = GetNewOptionForBlockedFilesRemediation();
            bool? treatFilesWithSensitiveDataAsBlocked =
                GetNewValueOfTreatingFilesWithSensitiveDataAsBlockedIfChanged();
            bool? treatFilesWithVulnerabilitiesAsBlocked =
                GetNewValueOfTreatingFilesWithVulnerabilitiesAsBlockedIfChanged();
            bool? strictBlockFilesStrategy = GetNewValueOfStrictBlockFilesStrategyIfChanged();
            bool? configurableBlockFilesStrategy = GetNewValueOfConfigurableBlockFilesStrategyIfChanged();

            return (blockedFileHandlingType,
                treatFilesWithSensitiveDataAsBlocked,
                treatFilesWithVulnerabilitiesAsBlocked,
                strictBlockFilesStrategy,
                configurableBlockFilesStrategy);
        }

        /// <summary>
        /// Null when BlockedFileHandlingType is the same in both configs, else the modified value.
        /// </summary>
        private MoveDeleteRemediationHandlingType? GetNewOptionForBlockedFilesRemediation()
        {
            MoveDeleteRemediationHandlingType? blockedFileHandlingType;
            if (_initialBlockedFileRemediationConfig.BlockedFileHandlingType !=
                _modifiedBlockedFileRemediationConfig.BlockedFileHandlingType)
            {
                blockedFileHandlingType = _modifiedBlockedFileRemediationConfig.BlockedFileHandlingType;
            }
            else
            {
                blockedFileHandlingType = default;
            }

            return blockedFileHandlingType;
        }

        /// <summary>
        /// Reported only when the modified strategy is Configurable and the initial one was
        /// Configurable or Strict, so Configurable to Strict yields null even when the flag
        /// differs.
        /// </summary>
        private bool? GetNewValueOfTreatingFilesWithSensitiveDataAsBlockedIfChanged()
        {
            bool? treatFilesWithSensitiveDataAsBlocked = null;
            if (IsSameConfigurableStrategy() || IsStrictToConfigurableStrategy())
            {
                if (_initialScanConfig.MoveDeleteRemediationConfig.ConfigurableBlockingStrategy
                        .ShouldTreatFilesWithSensitiveDataAsBlocked != _modifiedScanConfig.MoveDeleteRemediationConfig
                        .ConfigurableBlockingStrategy.ShouldTreatFilesWithSensitiveDataAsBlocked)
                {
                    treatFilesWithSensitiveDataAsBlocked =
                        _modifiedScanConfig.MoveDeleteRemediationConfig.ConfigurableBlockingStrategy
                            .ShouldTreatFilesWithSensitiveDataAsBlocked;
                }
            }

            return treatFilesWithSensitiveDataAsBlocked;
        }

        private bool IsSameConfigurableStrategy()
        {
            return _initialScanConfig.MoveDeleteRemediationConfig.BlockingStrategy ==
                    FileBlockingStrategy.Configurable &&
                    _modifiedScanConfig.MoveDeleteRemediationConfig.BlockingStrategy ==
                    FileBlockingStrategy.Configurable;
        }

        private bool IsStrictToConfigurableStrategy()
        {
            return _initialScanConfig.MoveDeleteRemediationConfig.BlockingStrategy ==
                FileBlockingStrategy.Strict &&
                _modifiedScanConfig.MoveDeleteRemediationConfig.BlockingStrategy ==
                FileBlockingStrategy.Configurable;
        }

        /// <summary>
        /// Follows the same rule as the sensitive-data flag, written with explicit else branches
        /// that return null.
        /// </summary>
        private bool? GetNewValueOfTreatingFilesWithVulnerabilitiesAsBlockedIfChanged()
        {
            bool? treatFilesWithVulnerabilitiesAsBlocked;
            if (IsSameConfigurableStrategy() || IsStrictToConfigurableStrategy())
            {
                if (_initialScanConfig.MoveDeleteRemediationConfig.ConfigurableBlockingStrategy
                        .ShouldTreatFilesWithVulnerabilitiesAsBlocked !=
                    _modifiedScanConfig.MoveDeleteRemediationConfig.ConfigurableBlockingStrategy
                        .ShouldTreatFilesWithVulnerabilitiesAsBlocked)
                {
                    treatFilesWithVulnerabilitiesAsBlocked =
                        _modifiedScanConfig.MoveDeleteRemediationConfig.ConfigurableBlockingStrategy
                            .ShouldTreatFilesWithVulnerabilitiesAsBlocked;
                }
                else
                {
                    treatFilesWithVulnerabilitiesAsBlocked = default;
                }
            }
            else
            {
                treatFilesWithVulnerabilitiesAsBlocked = default;
            }

            return treatFilesWithVulnerabilitiesAsBlocked;
        }

        /// <summary>
        /// When the strategy changed, true if it is now Strict and false otherwise; null when
        /// unchanged. E.g. Strict to Configurable gives false here and true from the configurable
        /// check, so the two results are either both null or both set.
        /// </summary>
        private bool? GetNewValueOfStrictBlockFilesStrategyIfChanged()
        {
            bool? strictBlockFilesStrategy;
            if (_initialScanConfig.MoveDeleteRemediationConfig.BlockingStrategy !=
                _modifiedScanConfig.MoveDeleteRemediationConfig.BlockingStrategy)
            {
                strictBlockFilesStrategy = _modifiedScanConfig.MoveDeleteRemediationConfig.BlockingStrategy ==
                                           FileBlockingStrategy.Strict;
            }
            else
            {
                strictBlockFilesStrategy = default;
            }

            return strictBlockFilesStrategy;
        }

        private bool? GetNewValueOfConfigurableBlockFilesStrategyIfChanged()
        {
            bool? configurableBlockFilesStrategy;
            if (_initialScanConfig.MoveDeleteRemediationConfig.BlockingStrategy !=
                _modifiedScanConfig.MoveDeleteRemediationConfig.BlockingStrategy)
            {
                configurableBlockFilesStrategy = _modifiedScanConfig.MoveDeleteRemediationConfig.BlockingStrategy ==
                                                 FileBlockingStrategy.Configurable;
            }
            else
            {
                configurableBlockFilesStrategy = default;
            }

            return configurableBlockFilesStrategy;
        }

        /// <summary>
        /// The handling-type helper also accepts a modified type that is already Move, so this
        /// holds whenever remediation was just enabled and Move is the modified handling type.
        /// </summary>
        private bool IsBlockedFilesRemediationStatusChangedToEnabledAndHandlingTypeIsMove(bool? isBlockedFilesRemediationEnabled, MoveDeleteRemediationHandlingType? blockedFileHandlingType)
        {
            return isBlockedFilesRemediationEnabled == true &&
                       IsHandlingTypeChangedToMoveOrWasAlreadyMove(blockedFileHandlingType);
        }

        /// <summary>
        /// A null argument means the enabled flag did not change, so the modified value here equals
        /// the initial one.
        /// </summary>
        private bool IsBlockedFilesRemediationStatusTrueAndUnchanged(bool? isBlockedFilesRemediationEnabled)
        {
            return !isBlockedFilesRemediationEnabled.HasValue && _modifiedBlockedFileRemediationConfig.IsEnabled;
        }

        /// <summary>
        /// Given the result of GetNewOptionForBlockedFilesRemediation, a non-null argument equals
        /// the modified handling type, so in effect this checks that the modified type is Move.
        /// </summary>
        private bool IsHandlingTypeChangedToMoveOrWasAlreadyMove(MoveDeleteRemediationHandlingType? blockedFileHandlingType)
        {
            return blockedFileHandlingType == MoveDeleteRemediationHandlingType.Move || _modifiedBlockedFileRemediationConfig.BlockedFileHandlingType == MoveDeleteRemediationHandlingType.Move;
        }

        /// <summary>
        /// Applies the selector to both tagging configs. E.g. false to true gives Enabled, true to
        /// false gives Disabled, and equal values give NotChanged.
        /// </summary>
        private ChangeStatus GetNewValueOfProperty(Func<FileTaggingConfig, bool> keySelector)
        {
            if (keySelector(_fileTaggingConfig.initialFileTaggingConfig) != keySelector(_fileTaggingConfig.modifiedFileTaggingConfig))
            {
                return keySelector(_fileTaggingConfig.modifiedFileTaggingConfig) ? ChangeStatus.Enabled : ChangeStatus.Disabled;
            }

            return ChangeStatus.NotChanged;
        }

        /// <summary>
        /// Gives the same three-way result for a single tag's IsEnabled flag.
        /// </summary>
        private static ChangeStatus GetStatusOfFileTag(FileTag initialTag, FileTag modifiedTag)
        {
            if (initialTag.IsEnabled != modifiedTag.IsEnabled)
            {
                return modifiedTag.IsEnabled ? ChangeStatus.Enabled : ChangeStatus.Disabled;
            }

            return ChangeStatus.NotChanged;
        }
        
        /// <summary>
        /// Returns the modified CustomName of the tag key only when it differs by ordinal
        /// comparison, else null.
        /// </summary>
        private static string GetKeyOfFileTag(FileTag initialTag, FileTag modifiedTag)
        {
            return initialTag.FileTagKey.CustomName != modifiedTag.FileTagKey.CustomName ? modifiedTag.FileTagKey.CustomName : default;
        }
    }
}
