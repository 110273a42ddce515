/*
 * Builds the news detail model with a fixed news type and localized title; the nullable id is
 * stored as text, empty when null.
 */
using System;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.SD.News;

public class NewsDetailModel : DetailBaseModel
{
    public int? ProviderId { get; set; }

    public NewsDetailModel(int? id, int? providerId = null)
    {
        Id = id.ToString();
        Type = DetailType.News;
        Name = Localization.News;
        ProviderId = providerId;
    }
}
