/*
 * Empty ABP module for the contracts assembly; it configures nothing itself.
 */
using Volo.Abp.Modularity;

namespace Zalvotia.Ics.Helmet;

public class HelmetApplicationContractsModule : AbpModule;
