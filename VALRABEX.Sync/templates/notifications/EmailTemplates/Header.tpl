<div class="header"><img src="cid:AppIco" alt="" width="16" height="16" /> %appshortname% (%serviceid%)</div>
