-- The tables of the FASTER database that the email agent reads and writes (PostgreSQL).
create table application_settings (
    domain_id int not null,
    setting text not null,
    value text not null default '',
    primary key (domain_id, setting)
);

create table users (
    user_id serial primary key,
    user_name text not null unique,
    password text not null, -- base64 of IV + AES cipher text, key in App.config (PasswordKey)
    time_zone text not null default 'UTC'
);

create table pm_scheduler (
    pm_scheduler_id serial primary key,
    first_occurrence timestamp not null,
    recurrence_days int not null check (recurrence_days > 0),
    end_date date not null,
    send_scheduled_notification boolean not null default true,
    inform_user_on_last_occurrence boolean not null default true,
    created_user_id int not null references users,
    admin_email_id text not null,
    cc_email_id text not null default '',
    bcc_email_id text not null default ''
);

-- stl_auto_email_template_id: the standard template (AutoEmailTemplate), 1 = PM auto email
create table auto_email_template (
    auto_email_template_id serial primary key,
    stl_auto_email_template_id int not null unique,
    template_name text not null unique
);

create table auto_email_template_body (
    auto_email_template_id int primary key references auto_email_template,
    email_from text not null,
    subject text not null,
    body text not null
);

create table person (
    person_id serial primary key,
    first_name text not null,
    last_name text not null,
    email text
);

create table asset (
    asset_id serial primary key,
    asset_number text not null unique,
    organization text not null
);

create table asset_pm (
    asset_pm_id serial primary key,
    asset_id int not null references asset,
    pm text not null,
    due_date date not null
);

create table asset_contact (
    contact_id serial primary key,
    asset_id int not null references asset,
    person_id int not null references person,
    email text,
    can_email_pm boolean not null default true,
    is_active boolean not null default true
);

-- notification_category_id: NotificationCategory, 1 = Application
create table person_notification_settings (
    person_notification_settings_id serial primary key,
    person_id int not null references person,
    notification_category_id int not null,
    send_email_notification boolean not null default true
);

-- reference_id: the organization the person is notified about
create table person_notification_assignment (
    person_notification_assignment_id serial primary key,
    person_notification_settings_id int not null references person_notification_settings,
    reference_id text not null
);

create table notification_log (
    notification_log_id serial primary key,
    auto_email_template_id int not null,
    asset_id int not null,
    asset_number text not null,
    person_id int,
    contact_id int,
    email_from text not null,
    email_to text not null,
    subject text not null,
    description text not null,
    notification_type text not null,
    sent_date timestamp not null
);
