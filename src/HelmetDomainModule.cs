/*
 * Empty ABP module for the domain assembly; it configures nothing itself.
 */
using Volo.Abp.Modularity;

namespace Zalvotia.Ics.Helmet;

public class HelmetDomainModule : AbpModule;
