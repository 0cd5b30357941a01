/*
 * Serves and changes the stored notifications: it reads them all, by id, through a dynamic tag
 * filter or only the open ones, and it closes or deletes them one at a time, by an id list or all
 * together, mapping entities to NotificationDTO through AutoMapper. Every write path ends in
 * HandleNotificationChanges, which first lets the local notification service react and then
 * broadcasts a notification-updated signal to other services. The id-based close and delete take
 * an alert flag so that the batch methods can suppress the per-item signal and send a single
 * signal after the whole batch. A close or delete that fails is caught and reported in that item's
 * response DTO rather than thrown.
 */
using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.NotificationServiceInterfaces;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Multiple;
using Allanor.WaveManager.Shared.DTO.Notifications;
using AutoMapper;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;

namespace Allanor.WaveManager.Server.Services.BusinessLogicServices
{
    public class NotificationBL : BaseWmServerBL
    {
        /// <summary>
        /// Data access for Notification entities; every read and write in this class goes through
        /// it.
        /// </summary>
        private readonly IOperationalRepository _repository;
        /// <summary>
        /// Used only to broadcast the notification-updated signal in HandleNotificationChanges.
        /// </summary>
        private readonly IInterServiceSignalClient _interServiceSignalClient;
        /// <summary>
        /// Told about each change before the signal is broadcast to other services.
        /// </summary>
        private readonly INotificationServiceInterface _notificationServiceInterface;

        public NotificationBL(ApplicationContext applicationContext, IMapper mapper, IStringLocalizer<NotificationBL> localize, ILogger<NotificationBL> logger, IOperationalRepository repository, IInterServiceSignalClient interServiceSignalClient, INotificationServiceInterface notificationServiceInterface)
            : base(applicationContext, mapper, logger, localize)
        {
            _repository = repository;
            _interServiceSignalClient = interServiceSignalClient;
            _notificationServiceInterface = notificationServiceInterface;
        }

        public IEnumerable<NotificationDTO> GetAllNotificationDTOs()
        {
            // No filtering or ordering here; rows come in whatever order the repository returns
            // them, unlike the filtered and unread queries.
            return _repository.GetAll<Notification>().Select(notification => _mapper.Map<NotificationDTO>(notification));
        }

        public NotificationDTO GetNotificationDTO(int id)
        {
            var notification = _repository.GetById<Notification>(id);
            return _mapper.Map<NotificationDTO>(notification);
        }

        /// <summary>
        /// Builds a LINQ expression tree from the request's tag pairs so the repository can apply
        /// it as a query predicate. Each tag names a Notification property and gives a string
        /// value, and the tags are ANDed onto a constant true, so an empty tag list matches every
        /// row. A null tag list returns all notifications unordered.
        /// </summary>
        public IEnumerable<NotificationDTO> GetFilteredNotificationDTOs(NotificationRequestDTO notificationRequestDTO)
        {
            if (notificationRequestDTO.FilterTags != null)
            {
                // transform to dictionary
                Dictionary<string, string> tagsDictionary = notificationRequestDTO.FilterTags.ToDictionary(f => f.PropertyName, f => f.Value);
                ParameterExpression param = Expression.Parameter(typeof(Notification), "x");
                Expression body = Expression.Constant(true);
                foreach (var p in tagsDictionary)
                {
                    // special case for Date Time
                    if (p.Key == nameof(Notification.TriggerDateTime_Utc))
                    {
                        var member = Expression.Property(param, p.Key);
                        var expression = MakeBinary(ExpressionType.GreaterThanOrEqual, member, tagsDictionary[p.Key]);
                        body = Expression.AndAlso(body, expression);

                        var dtParser = DateTime.Parse(p.Value);
                        dtParser = dtParser.AddDays(1);
                        // The upper bound is turned back into a short date string so MakeBinary
                        // parses it the same way as the lower bound.
                        expression = MakeBinary(ExpressionType.LessThan, member, dtParser.ToShortDateString());
                        body = Expression.AndAlso(body, expression);
                    }
                    else
                    {
                        // Every other tag becomes an equality test, with the string converted to
                        // the property's type by MakeBinary.
                        var member = Expression.Property(param, p.Key);
                        var expression = MakeBinary(ExpressionType.Equal, member, tagsDictionary[p.Key]);
                        body = Expression.AndAlso(body, expression);
                    }
                }

                // The lambda must reuse the same ParameterExpression instance that every member
                // access above was built on.
                Expression<Func<Notification, bool>> conditionSearch = Expression.Lambda<Func<Notification, bool>>(body, param);
                // Filtered results come newest first.
                return _repository.Where(conditionSearch).OrderByDescending(p => p.TriggerDateTime_Utc).Select(notification => _mapper.Map<NotificationDTO>(notification));
            }
            else
            {
                return _repository.GetAll<Notification>().Select(notification => _mapper.Map<NotificationDTO>(notification));
            }
        }

        public IEnumerable<NotificationDTO> GetUnreadNotificationDTOs()
        {
            // Open means IsClosed is false; these come oldest first, the reverse of the filtered
            // query.
            var unreadNotifications = _repository.Where<Notification>(notification => notification.IsClosed == false);
            return unreadNotifications.OrderBy(notification => notification.TriggerDateTime_Utc).Select(notification => _mapper.Map<NotificationDTO>(notification));
        }

        /// <summary>
        /// Closes every stored notification, including ones already closed, and signals once
        /// afterwards even if nothing changed.
        /// </summary>
        public UpdateMultipleOperationResponseDTO CloseAllNotifications()
        {
            var response = new UpdateMultipleOperationResponseDTO();
            var notifications = _repository.GetAll<Notification>();
            // ToArray forces the lazy Select to run here, so all closes are done before the change
            // signal is sent.
            response.UpdateOperationResponses = notifications.Select(notification => CloseNotification(notification)).ToArray();
            HandleNotificationChanges();
            return response;
        }

        /// <summary>
        /// With alert true a successful close is signalled at once; batch callers pass false and
        /// signal once themselves. An unknown id yields a not-updated response with a localized
        /// message instead of an exception.
        /// </summary>
        public UpdateOperationResponseDTO CloseNotification(int id, bool alert = true)
        {
            var notification = _repository.GetById<Notification>(id);
            if (notification != null)
            {
                var response = CloseNotification(notification);
                if (response.IsUpdated && alert)
                {
                    HandleNotificationChanges();
                }
                return response;
            }
            else
            {
                var response = new UpdateOperationResponseDTO();
                response.ItemId = id.ToString();
                response.IsUpdated = false;
                response.ErrorMessage = _localize["Notification not found!"];
                return response;
            }
        }

        public UpdateMultipleOperationResponseDTO CloseMultipleNotifications(MultipleItemRequestDTO multipleNotificationRequestDTO)
        {
            var response = new UpdateMultipleOperationResponseDTO();
            // GetValidIntIds decides which ids are attempted; each result, found or not, lands in
            // the array in the order of those ids.
            response.UpdateOperationResponses = multipleNotificationRequestDTO.GetValidIntIds().Select(notificationId => CloseNotification(notificationId, false)).ToArray();
            HandleNotificationChanges();
            return response;
        }

        /// <summary>
        /// Deletes every stored notification one at a time; a failed delete is recorded in its own
        /// response and does not stop the rest.
        /// </summary>
        public DeleteMultipleOperationResponseDTO DeleteAllNotifications()
        {
            var response = new DeleteMultipleOperationResponseDTO();
            var notifications = _repository.GetAll<Notification>();
            response.DeleteOperationResponses = notifications.Select(notification => DeleteNotification(notification)).ToArray();
            HandleNotificationChanges();
            return response;
        }

        /// <summary>
        /// Same contract as the id-based close: alert controls the immediate signal, and an unknown
        /// id returns a not-deleted response.
        /// </summary>
        public DeleteOperationResponseDTO DeleteNotification(int id, bool alert = true)
        {
            var notification = _repository.GetById<Notification>(id);
            if (notification != null)
            {
                var response = DeleteNotification(notification);
                if (response.IsDeleted && alert)
                {
                    HandleNotificationChanges();
                }
                return response;
            }
            else
            {
                var response = new DeleteOperationResponseDTO();
                response.ItemId = id.ToString();
                response.IsDeleted = false;
                response.ErrorMessage = _localize["Notification not found!"];
                return response;
            }
        }

        public DeleteMultipleOperationResponseDTO DeleteMultipleNotifications(MultipleItemRequestDTO multipleNotificationRequestDTO)
        {
            var response = new DeleteMultipleOperationResponseDTO();
            // Per-item signals are suppressed; ToArray runs every delete before the single signal
            // below.
            response.DeleteOperationResponses = multipleNotificationRequestDTO.GetValidIntIds().Select(notificationId => DeleteNotification(notificationId, false)).ToArray();
            HandleNotificationChanges();
            return response;
        }

        /// <summary>
        /// Sets IsClosed and persists the entity; an exception from the repository becomes a
        /// not-updated response carrying the exception message.
        /// </summary>
        private UpdateOperationResponseDTO CloseNotification(Notification notification)
        {
            UpdateOperationResponseDTO response = new UpdateOperationResponseDTO();
            try
            {
                response.ItemId = notification.Id.ToString();

                if (notification != null)
                {
                    notification.IsClosed = true;
                    _repository.Update(_mapper.Map<Notification>(notification));
                    response.IsUpdated = true;
                }
                else
                {
                    response.IsUpdated = false;
                    response.ErrorMessage = _localize["Notification not found!"];
                }
            }
            catch (Exception ex)
            {
                response.IsUpdated = false;
                response.ErrorMessage = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Any exception while deleting is caught and returned as a not-deleted response with its
        /// message, so batch deletes carry on.
        /// </summary>
        private DeleteOperationResponseDTO DeleteNotification(Notification notification)
        {
            DeleteOperationResponseDTO response = new DeleteOperationResponseDTO();
            try
            {
                response.ItemId = notification.Id.ToString();
                _repository.Delete(notification);
                response.IsDeleted = true;
            }
            catch (Exception ex)
            {
                response.IsDeleted = false;
                response.ErrorMessage = ex.Message;
            }
            return response;
        }
                
        /// <summary>
        /// Builds "left op constant", converting the string to the member's type; string members
        /// take it unchanged. A null or empty value becomes a null constant, and a non-nullable
        /// member is first lifted to its nullable type so the comparison is legal: for an int
        /// member and "" this builds (int?)x.Member op null. Otherwise the underlying type of a
        /// nullable member is used, enums are parsed by Enum.Parse, Guids by Guid.Parse and the
        /// rest by Convert.ChangeType, so "5" on an int member becomes the int 5.
        /// </summary>
        private static Expression MakeBinary(ExpressionType type, Expression left, string value)
        {
            object typedValue = value;
            if (left.Type != typeof(string))
            {
                if (string.IsNullOrEmpty(value))
                {
                    typedValue = null;
                    if (Nullable.GetUnderlyingType(left.Type) == null)
                    {
                        left = Expression.Convert(left, typeof(Nullable<>).MakeGenericType(left.Type));
                    }
                }
                else
                {
                    try
                    {
                        var valueType = Nullable.GetUnderlyingType(left.Type) ?? left.Type;
                        typedValue = valueType.IsEnum ? Enum.Parse(valueType, value) :
                                     valueType == typeof(Guid) ? Guid.Parse(value) :
                                     Convert.ChangeType(value, valueType);
                    }
                    catch { /* ignored */ }
                }
            }
            // The constant takes the possibly lifted member type so both sides match, e.g. 5
            // becomes a constant of type int? when the member is int?.
            ConstantExpression right = Expression.Constant(typedValue, left.Type);
            return Expression.MakeBinary(type, left, right);
        }

        /// <summary>
        /// Public so other callers can announce changes too; the local notification service is
        /// informed first, then the broadcast goes out.
        /// </summary>
        public void HandleNotificationChanges()
        {
            _notificationServiceInterface.HandleNotificationChanges(_applicationContext);

            var notificationUpdatedInterServiceSignal = new NotificationUpdatedInterServiceSignal();

            // The signal's own id labels the message, the signal serialized as JSON is its
            // payload, and the client id from the application context travels with it.
            var notificationUpdatedInterServiceSignalMessage = new InterServiceSignalMessage
            {
                Id = notificationUpdatedInterServiceSignal.GetId(),
                Payload = JsonSerializer.Serialize(notificationUpdatedInterServiceSignal),
                AssociatedClientId = _applicationContext.AssociatedClientId
            };
            _interServiceSignalClient.SendToAll(notificationUpdatedInterServiceSignalMessage);
        }
    }
}
