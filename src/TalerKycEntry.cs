using System.Collections.Generic;

namespace BTCPayServer.Plugins.Taler.Services;

/// <summary>
/// A KYC account the merchant holds at one exchange, as reported by the
/// merchant backend's <c>/private/kyc</c> endpoints.
/// </summary>
/// <param name="PaytoUri">The payto account URI this entry belongs to.</param>
/// <param name="HWire">Merchant-side identifier of that account.</param>
/// <param name="Status">KYC status of the account as reported by the backend.</param>
/// <param name="ExchangeUrl">The exchange the account lives at.</param>
/// <param name="ExchangeCurrency">Currency of that exchange.</param>
/// <param name="NoKeys">The merchant could not fetch the exchange's keys.</param>
/// <param name="AuthConflict">The exchange signalled an authorisation conflict.</param>
/// <param name="ExchangeHttpStatus">HTTP status, when the exchange answered non-200.</param>
/// <param name="ExchangeCode">Taler error code, when the exchange answered non-200.</param>
/// <param name="AccessToken">Access token, or null while the account still needs to be set up.</param>
/// <param name="PaytoKycAuths">The auth targets reported for this account.</param>
/// <param name="Limits">KYC thresholds that apply to this account.</param>
public record TalerKycEntry(
	string PaytoUri,
	string HWire,
	string Status,
	string ExchangeUrl,
	string ExchangeCurrency,
	bool NoKeys,
	bool AuthConflict,
	int? ExchangeHttpStatus,
	int? ExchangeCode,
	string? AccessToken,
	IReadOnlyList<string> PaytoKycAuths,
	IReadOnlyList<TalerKycLimit> Limits);

/// <summary>
/// A KYC threshold the exchange applies to the account.
/// </summary>
/// <param name="OperationType">The kind of operation the limit applies to.</param>
/// <param name="Timeframe">The period over which the amounts are summed.</param>
/// <param name="Threshold">The amount above which KYC is required.</param>
/// <param name="SoftLimit">Whether passing KYC lifts the limit.</param>
public record TalerKycLimit(string OperationType, TimeSpan Timeframe, string Threshold, bool SoftLimit);
