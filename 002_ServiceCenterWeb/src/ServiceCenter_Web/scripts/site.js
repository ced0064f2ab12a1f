/* LobbyCentral site script: the client functions the pages' C# calls (PageBase.RunJQueryScript, OpenModal,
   CloseModal, ShowDialogBox...). Needs jQuery (scripts/lib/jquery.min.js, from npm). */

/* modals: divs with class "modal" in the page; target is a selector ('#id') or the element */
function showModal(target) {
    var $m = $(target);
    if ($('#modal-overlay').length === 0) {
        $('<div id="modal-overlay" class="modal-overlay"></div>').appendTo('body');
    }
    $('#modal-overlay').show();
    $m.addClass('modal-open').show();
    $m.find('input:text:visible:first').focus();
}

function closeModal(target) {
    $(target).removeClass('modal-open').hide();
    if ($('.modal-open').length === 0) {
        $('#modal-overlay').hide();
    }
}

/* the dialog box of PageBase.ShowDialogBox; OK goes to redirectUrl when one is given */
function showDialogBox(title, message, icon, width, redirectUrl) {
    var $d = $('#dialog-box');
    if ($d.length === 0) {
        $d = $('<div id="dialog-box" class="modal dialog-box"><h3 class="dialog-title"></h3>' +
               '<div class="dialog-message"></div><div class="dialog-buttons">' +
               '<button type="button" class="dialog-ok">OK</button></div></div>').appendTo('body');
    }
    $d.find('.dialog-title').text(title);
    $d.find('.dialog-message').html(message);
    $d.css('width', width > 0 ? width + 'px' : '');
    $d.find('.dialog-ok').off('click').on('click', function () {
        closeModal('#dialog-box');
        if (redirectUrl) {
            window.location.href = redirectUrl;
        }
    });
    showModal('#dialog-box');
}

/* a short message that fades away */
function showActionMessage(message, queueType) {
    var $a = $('<div class="action-message"></div>').text(message).appendTo('body');
    setTimeout(function () { $a.fadeOut(400, function () { $a.remove(); }); }, 3000);
}

function showHelpBox(message) {
    showDialogBox('Help', message, '', 0, '');
}

/* RequestDetail's attachments: handlers/Download.ashx sends the file */
function downloadFile(attachmentID) {
    window.location.href = '/handlers/Download.ashx?attachmentID=' + attachmentID;
}

/* the busy overlay while a postback runs */
function blockUI() {
    if ($('#busy-overlay').length === 0) {
        $('<div id="busy-overlay" class="busy-overlay">Please wait...</div>').appendTo('body');
    }
    $('#busy-overlay').show();
}

function unblockUI() {
    $('#busy-overlay').hide();
}

function showLocationDialog() { showModal('#location'); }
function closeLocationDialog() { closeModal('#location'); }
function showLicenseDialog() { showModal('#license'); }
function closeLicenseDialog() { closeModal('#license'); }

/* queue notifications when notificationPushMethod is not WebSync: raised as document events for the pages
   that listen to them */
function sendQueueUpdateAlert(queueID, locationID, requestID, customerName, reportToName, counter, isReturn, isGlobal, calloutNumber, isWorkQueue, action) {
    $(document).trigger('lc:queueUpdate', [{
        QueueID: queueID, LocationID: locationID, RequestID: requestID, CustomerName: customerName,
        ReportToName: reportToName, Counter: counter, IsReturn: isReturn, IsGlobalQueue: isGlobal,
        CalloutNumber: calloutNumber, IsWorkQueue: isWorkQueue, Action: action
    }]);
}

function sendAppointmentCheckInAlert(userID, locationID, requestID, name, notifyType) {
    $(document).trigger('lc:appointmentCheckIn', [{
        UserID: userID, LocationID: locationID, RequestID: requestID, CustomerName: name, NotifyType: notifyType
    }]);
}

/* keeps the logged-in user's session alive and tells the app server's watchdog the user is still here */
function startUserCheckIn(url, intervalMs) {
    var beat = function () { $.get(url); };
    beat();
    return setInterval(beat, intervalMs || 60000);
}

/* Mono renders a multi-line TextBox as <textarea>\r\n\t<text>: the browser drops the newline but would post the
   indent back with every save */
function trimTextAreas() {
    $('textarea').val(function (i, value) { return value.replace(/^\t+/, ''); });
}

$(function () {
    $('.modal').hide();
    trimTextAreas();
    /* partial postbacks: unblock when they end */
    if (window.Sys && Sys.WebForms && Sys.WebForms.PageRequestManager) {
        Sys.WebForms.PageRequestManager.getInstance().add_endRequest(function () { unblockUI(); trimTextAreas(); });
    }
});
