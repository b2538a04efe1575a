<html><head><style>%css%</style></head><body>
%header%
<div class="message">This is a test notification. Mail notifications are set up correctly.</div>
</body></html>
